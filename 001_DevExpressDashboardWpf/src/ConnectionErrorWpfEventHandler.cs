namespace DevExpress.DashboardWpf {
    /// <summary>
    /// Represents the method that handles the <see cref="DashboardControl.ConnectionError"/> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="ConnectionErrorWpfEventArgs"/> object that contains the event data.</param>
    public delegate void ConnectionErrorWpfEventHandler(object sender, ConnectionErrorWpfEventArgs e);
}
