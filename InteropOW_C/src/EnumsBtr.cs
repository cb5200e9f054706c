using System;

namespace InteropOW_C
{
	//
	// Summary:
	//     Opération traitées dans le fichier Btrieve
	public enum OpBtr : short
	{
		//
		// Summary:
		//     Opération BTRIEVE pour OPENER un fichier
		BOPEN = 0,
		//
		// Summary:
		//     Opération BTRIEVE pour FERMER un fichier
		BCLOSE = 1,
		//
		// Summary:
		//     Opération BTRIEVE pour INSERTER un enregistrement
		BINSERT = 2,
		insert = 2,
		Insert = 2,
		B_INSERT = 2,
		//
		// Summary:
		//     Opération BTRIEVE pour UPDATER un enregistrement
		BUPDATE = 3,
		upDate = 3,
		Update = 3,
		B_UPDATE = 3,
		//
		// Summary:
		//     Opération BTRIEVE pour DELETER un enregistrement
		BDELETE = 4,
		delete = 4,
		Delete = 4,
		B_DELETE = 4,
		//
		// Summary:
		//     Opération BTRIEVE pour TROUVER un enregistrement
		BGETEQ = 5,
		equal = 5,
		GetEqual = 5,
		B_GET_EQUAL = 5,
		//
		// Summary:
		//     Opération BTRIEVE pour TROUVER un enregistrement suivant
		BGETNXT = 6,
		GetNext = 6,
		B_GET_NEXT = 6,
		//
		// Summary:
		//     Opération BTRIEVE pour TROUVER un enregistrement précédent
		BGETPREV = 7,
		//
		// Summary:
		//     Opération BTRIEVE pour TROUVER un enregistrement supérieur
		BGETGRT = 8,
		// Suivant strictement supérieur: les boucles qui repassent la dernière clé lue avancent.
		greaterEq = 8,
		//
		// Summary:
		//     Opération BTRIEVE pour TROUVER un enregistrement supérieur ou égale
		BGETGREQ = 9,
		GetGreaterOrEqual = 9,
		B_GET_GE = 9,
		B_GET_NEXT_EQUAL = 9,
		//
		// Summary:
		//     Opération BTRIEVE pour TROUVER un enregistrement inférieur
		BGETLES = 10,
		//
		// Summary:
		//     Opération BTRIEVE pour TROUVER un enregistrement inférieur ou égal
		BGETLESE = 11,
		//
		// Summary:
		//     Opération BTRIEVE pour TROUVER le premier enregistrement
		BGETLW = 12,
		firstAsc = 12,
		//
		// Summary:
		//     Opération BTRIEVE pour TROUVER le dernier enregistrement
		BGETHI = 13,
		//
		// Summary:
		//     Opération BTRIEVE pour CREER un Fichier
		BCREATE = 14,
		//
		// Summary:
		//     Opération BTRIEVE pour recevoir le status du fichier
		BSTAT = 15,
		//
		// Summary:
		//     Opération BTRIEVE pour étendre un fichier
		BEXTEND = 16,
		//
		// Summary:
		//     Opération BTRIEVE pour définir le répertoire courant
		BSDIR = 17,
		//
		// Summary:
		//     Opération BTRIEVE pour obtenir le répertoire courant
		BGDIR = 18,
		//
		// Summary:
		//     Opération BTRIEVE pour débuter une transaction
		BBEGIN = 19,
		//
		// Summary:
		//     Opération BTRIEVE pour terminer la transaction
		BEND = 20,
		//
		// Summary:
		//     Opération BTRIEVE pour annuler une transaction
		BABORT = 21,
		//
		// Summary:
		//     Opération BTRIEVE pour avoir la position absolue dans un fichier
		BGETPOS = 22,
		//
		// Summary:
		//     Opération BTRIEVE pour TROUVER la position absolue dans le fichier
		BGETDRC = 23,
		//
		// Summary:
		//     Opération BTRIEVE pour avancer le curseur courant de lecture d'un enregistrement
		BSTEPNEXT = 24,
		//
		// Summary:
		//     Opération BTRIEVE pour arrêter Btrieve
		BSTOP = 25,
		//
		// Summary:
		//     Opération BTRIEVE pour retourner le numéro de version de Btrieve
		BVERS = 26,
		//
		// Summary:
		//     Opération BTRIEVE pour déverrouiller un enregistrement
		BUNLOCK = 27,
		//
		// Summary:
		//     Opération BTRIEVE pour reset le nom du répertoire et le mode
		BRESET = 28,
		//
		// Summary:
		//     Opération BTRIEVE pour placer un ID de programme pour occuper un fichier
		BSETOWNER = 29,
		//
		// Summary:
		//     Opération BTRIEVE  pour effacer l'ID de programme
		BCLROWNER = 30,
		//
		// Summary:
		//     Opération BTRIEVE pour créer un index superflu
		BCRTSUPIDX = 31,
		//
		// Summary:
		//     Opération BTRIEVE pour dropper un index superflu
		BDRPSUPIDX = 32,
		//
		// Summary:
		//     Opération BTRIEVE pour aller à l'enregistrement premier
		BSTEPFIRST = 33,
		//
		// Summary:
		//     Opération BTRIEVE pour aller au dernier enregistrement
		BSTEPLAST = 34,
		//
		// Summary:
		//     Opération BTRIEVE pour aller à l'enregistrement précédent
		BSTEPPREV = 35,
		//
		// Summary:
		//     Opération BTRIEVE Get next not recommended use Btrieve 2.0 version 6.15
		B_GET_NEXT_EXTENDED = 36,
		//
		// Summary:
		//     Opération BTRIEVE Version 6.15 Get previous not recommended use
		B_GET_PREV_EXTENDED = 37,
		//
		// Summary:
		//     Opération BTRIEVE Version 6.15 step Next not recommended use
		B_STEP_NEXT_EXT = 38,
		//
		// Summary:
		//     Opération BTRIEVE Version 6.15 step Previous not recommended use
		B_STEP_PREVIOUS_EXT = 39,
		//
		// Summary:
		//     Opération BTRIEVE Version 6.15
		B_EXT_INSERT = 40,
		//
		// Summary:
		//     Opération BTRIEVE Version 6.15 mettre à jour le miscellaneous data
		B_MISC_DATA = 41,
		//
		// Summary:
		//     Opération BTRIEVE Version 6.15 Continuous non recommandée
		B_CONTINUOUS = 42,
		//
		// Summary:
		//     Version 6.15
		B_SEEK_PERCENT = 44,
		//
		// Summary:
		//     Version 6.15
		B_GET_PERCENT = 45,
		//
		// Summary:
		//     Décalage à ajouter à une opération de lecture pour ne lire que la clé
		BKEY50 = 50,
		//
		// Summary:
		//     Opération BTRIEVE pour lire la clé du dernier enregistrement (BGETHI + BKEY50)
		BGETKEYLAST = 63,
		//
		// Summary:
		//     Version 6.15
		B_CHUNK_UPDATE = 53,
		//
		// Summary:
		//     Opération BTRIEVE Version 6.15
		BCBEGIN = 1019,
	}

	//
	// Summary:
	//     Modes d'ouverture d'un fichier btrieve
	public enum OpenModeBtr : sbyte
	{
		//
		// Summary:
		//     Mode par defaut = Normal
		NORMAL = 0,
		Normal = 0,
		DefaultMode = 0,
		//
		// Summary:
		//     Btrieve accélère ses accès logiques et physique
		ACCEL = -1,
		//
		// Summary:
		//     Meilleur performance pour la lecture
		READ = -2,
		//
		// Summary:
		//     Retarde la vérification pour augmenter les performances
		VERIFY = -3,
		//
		// Summary:
		//     Accès exlusif
		EXCLUSIV = -4,
	}

	//
	// Summary:
	//     Définir le type d'agenda
	[Flags]
	public enum AgendaActionType : int
	{
		//
		// Summary:
		//     Modification des horaires de la plage sur le planning
		Hroraires = 0x0,
		//
		// Summary:
		//     Insertion d'un nouveau rdv
		Insert = 0x1,
		Ajout = 0x1,
		//
		// Summary:
		//     Modification d'un evenement valide
		Modification = 0x2,
		//
		// Summary:
		//     Suppression d'un evenement valide
		Supression = 0x4,
		Suppression = 0x4,
		//
		// Summary:
		//     Déplacement d'un evenemnt valide à une nouvelle date via DragDrop entre autre
		Deplacement = 0x8,
		ModificationHoraireRDV = 0x8,
		//
		// Summary:
		//     Ajout d'un RDV depuis un planning externe
		SourceExterne = 0x10,
		//
		// Summary:
		//     Enregistrement des absences (Cyvelix >= 3.33.0.18)
		Enregistrement_Absences = 0x20,
	}

	//
	// Summary:
	//     Index pour les jours de fichiers logs CLIA7
	public enum AgendaIndexLog_Cli : byte
	{
		//
		// Summary:
		//     Jour du Log
		JourLog = 0x0,
		//
		// Summary:
		//     Jour du RDV
		JourRdv = 0x1,
	}

	//
	// Summary:
	//     Index pour un rdv cl'Agenda!
	public enum AgendaIndex_Cli : byte
	{
		//
		// Summary:
		//     Jour du RDV
		Jour = 0x0,
	}

	//
	// Summary:
	//     Enum pour les index constants empruntés dans Cli.dat
	public enum CleIndex_Cli : byte
	{
		//
		// Summary:
		//     Index de la clé numéro
		Numero = 0x0,
		//
		// Summary:
		//     Index de la clé nom
		Nom = 0x1,
		//
		// Summary:
		//     Index de la clé numPerso
		NumPerso = 0x2,
	}

	//
	// Summary:
	//     Enum pour les index constants empruntés dans Idx.dat!
	public enum CleIndex_CliIdx : byte
	{
		//
		// Summary:
		//     Index de la clé numDossier
		numDossierL = 0x0,
		//
		// Summary:
		//     Index de la clé numFiche
		numfiche = 0x1,
	}

	//
	// Summary:
	//     Enum pour les index constants empruntés dans CliIndx.dat
	public enum CleIndex_CliIndx : byte
	{
		//
		// Summary:
		//     Index de la clé numéro
		Numero = 0x0,
		//
		// Summary:
		//     Index de la clé nom
		Nom = 0x1,
		//
		// Summary:
		//     Index de la clé prenom
		Prenom = 0x2,
		//
		// Summary:
		//     Index de la clé numPerso
		NumPerso = 0x3,
		//
		// Summary:
		//     Index de la clé nomVitale
		NomVitale = 0x4,
		//
		// Summary:
		//     Index de la clé prenomVitale
		PrenomVitale = 0x5,
		//
		// Summary:
		//     Index de la clé numeroSecu
		NumeroSecu = 0x6,
		//
		// Summary:
		//     Index de la clé numtel1
		NumTel1 = 0x7,
		//
		// Summary:
		//     Index de la clé numtel2
		NumTel2 = 0x8,
		//
		// Summary:
		//     Index de la clé numtel3
		NumTel3 = 0x9,
	}

	//
	// Summary:
	//     Enum pour les index constants empruntés dans Observ.dat
	public enum CleIndex_Obs : byte
	{
		//
		// Summary:
		//     Index de la clé client
		Client = 0x0,
	}

	//
	// Summary:
	//     Enum pour les index constants empruntés dans Sms.dat
	public enum SmsIndex_Key : byte
	{
		//
		// Summary:
		//     Index de la clé client
		Fiche = 0x0,
		//
		// Summary:
		//     Index de la clé medecin
		Cabinet = 0x1,
		//
		// Summary:
		//     Index de la clé date
		Jour = 0x2,
		//
		// Summary:
		//     Index de la clé all pour lire touts les Sms pour un client ou un medecin donnés
		All = 0x3,
	}
}
