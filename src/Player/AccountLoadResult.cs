namespace Player
{
    /// <summary>
    /// Result of MetaProgressionManager.LoadAccount().
    /// </summary>
    public enum AccountLoadResult
    {
        /// <summary>
        /// Loaded sits at zero, so a default-initialised result reads as loaded.
        /// </summary>
        Loaded,      // file esistente e validato
        Created,     // nessun file su disco, nessun dato precedente: appena nato
        Deprecated   // dati letti tramite percorso di compatibilità
    }
}
