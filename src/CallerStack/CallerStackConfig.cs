namespace BelneVel.FileServices.CallerStack
{
	/// <summary>
	/// Summary description for Config.
	/// </summary>
	public class CallerStackConfig
	{
    /// <summary>
    /// True by default. False removes the description label and splitter on connection.
    /// </summary>
    public bool         ShowDescription = true;
		public CallerStackConfig() {}
	}
}
