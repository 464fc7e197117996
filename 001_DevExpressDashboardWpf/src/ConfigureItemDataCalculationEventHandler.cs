namespace DevExpress.DashboardWpf {
    /// <summary>
    /// Represents the method that handles the <see cref="DashboardControl.ConfigureItemDataCalculation" /> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="DevExpress.DashboardWpf.ConfigureItemDataCalculationEventArgs" /> object that contains the event data.</param>
    public delegate void ConfigureItemDataCalculationEventHandler(object sender, ConfigureItemDataCalculationEventArgs e);
}
