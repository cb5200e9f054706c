namespace InteropOW_C
{
	//
	// Summary:
	//     Status retournés par le moteur Btrieve (numérotation Btrieve) et par ce wrapper.
	//     Une même valeur porte les différents noms employés par les appelants.
	public enum StatusBtr : int
	{
		//
		// Summary:
		//     Opération réussie
		B_NO_ERROR = 0,
		B_SUCCESS = 0,
		OK = 0,
		Ok = 0,
		ALL_RIGHT = 0,
		successful = 0,
		Success = 0,
		S_OKAY = 0,
		STATUS_OK = 0,
		InteropBtr_StsNoError = 0,
		//
		// Summary:
		//     Opération invalide
		B_INVALID_FUNCTION = 1,
		invalidOp = 1,
		B_ERROR = 1,
		//
		// Summary:
		//     Erreur d'entrée/sortie
		B_DEVICE_IO_ERROR = 2,
		StatusFileCorrupted = 2,
		//
		// Summary:
		//     Fichier non ouvert
		B_FILE_NOT_OPEN = 3,
		StatusFileNotOpened = 3,
		//
		// Summary:
		//     Clé non trouvée
		B_KEY_VALUE_NOT_FOUND = 4,
		S_KEY_VALUE_NOT_FOUND = 4,
		StatusKeyNotFound = 4,
		B_RECORD_NOT_FOUND = 4,
		InteropBtr_StsNoRecord = 4,
		//
		// Summary:
		//     Clé en double
		B_DUPLICATE_KEY_VALUE = 5,
		//
		// Summary:
		//     Numéro de clé invalide
		B_INVALID_KEYNUMBER = 6,
		//
		// Summary:
		//     Positionnement invalide (pas d'enregistrement courant)
		B_INVALID_POSITION = 8,
		InteropBtr_StsInvalidPositioning = 8,
		//
		// Summary:
		//     Fin de fichier
		B_END_OF_FILE = 9,
		eof = 9,
		//
		// Summary:
		//     Nom de fichier invalide
		BTR_BAD_PATH_NAME = 11,
		//
		// Summary:
		//     Fichier introuvable
		BTR_FILE_NOT_EXISTS = 12,
		fileNotFound = 12,
		//
		// Summary:
		//     Gestionnaire d'enregistrements inactif
		RecordManagerInactive = 20,
		//
		// Summary:
		//     Buffer de données trop court
		B_DATALENGTH_ERROR = 22,
		//
		// Summary:
		//     Erreur de répertoire
		NoPath = 35,
		//
		// Summary:
		//     Erreur de transaction
		TransactionError = 36,
		//
		// Summary:
		//     Index incomplet
		IdxFile = 56,
		//
		// Summary:
		//     Fichier existant
		B_FILE_ALREADY_EXISTS = 59,
		//
		// Summary:
		//     Conflits de verrouillage (réessayés à l'ouverture)
		B_DEADLOCK = 78,
		B_CONFLICT = 80,
		B_LOCK_ERROR = 81,
		B_NOT_CONCURRENT_IN_TRANSACTION = 84,
		//
		// Summary:
		//     Echecs propres au wrapper et aux appelants (hors numérotation Btrieve)
		NonDefini = -1,
		fail = -2,
		B_NOT_A_KEY_VALUE = -3,
		e_clsRefresh = -4,
		e_drvrefresh = -5,
	}
}
