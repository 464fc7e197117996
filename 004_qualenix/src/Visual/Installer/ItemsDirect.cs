namespace qualenix.Visual.Installer
{
    /// <summary>
    /// Способы отображения IntallerItem в InstallerItemPanel 
    /// </summary>
    public enum ItemsDirect
    {
        /// <summary>
        /// Auto is 0, so an unset field of this type resolves its direction from Parent.
        /// </summary>
        Auto,       //Определается автоматически  - по параметру Parent
        Vertical,   //Отображается всегда вертикально
        Horizontal  //Отображается всегда горизонтально
    }
}
