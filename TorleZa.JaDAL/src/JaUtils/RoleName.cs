namespace JaUtils
{
    /// <summary>
    /// Role names, stored by name in AppRole.RoleName and matched against the "role" claim.
    /// </summary>
    public enum RoleName
    {
        Administrateur,
        Operateur,
        Gestion,
        Consultation,
        Cabinet,
        Praticien,
        Assistante,
        Externe
    }
}
