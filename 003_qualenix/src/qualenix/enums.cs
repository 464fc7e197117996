namespace qualenix
{
    /// <summary>
    /// Operation for new operands
    /// </summary>
    public enum CreateInMode
    {
        /// <summary>
        /// None is zero, so it is the value of an uninitialised field.
        /// </summary>
        None = 0,    
        New = 1,     
        /// <summary>
        /// Values are explicit; keep them unchanged if they are stored or passed as numbers.
        /// </summary>
        Move = 2,
        Copy = 3,
        Inherit = 4,
        Link = 5
    }

    /// <summary>
    /// Measure of byte size
    /// </summary>
    public enum ByteSize
    {
        /// <summary>
        /// Byte
        /// </summary>
        b = 0,
        /// <summary>
        /// Kilobyte
        /// </summary>
        Kb = 1,
        /// <summary>
        /// Megabyte
        /// </summary>
        Mb = 2,
        /// <summary>
        /// Gigabyte
        /// </summary>
        Gb = 3,
        /// <summary>
        /// Terabyte
        /// </summary>
        Tb = 4 
    }
}
