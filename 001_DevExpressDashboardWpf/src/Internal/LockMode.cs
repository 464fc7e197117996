namespace DevExpress.DashboardWpf.Internal {
    /// <exclude/>
    /// <summary>
    /// For internal use.
    /// </summary>
    public enum LockMode {
        /// <summary>
        /// Up and Down are the only two modes.
        /// </summary>
        Up,
        Down,
    }
}
