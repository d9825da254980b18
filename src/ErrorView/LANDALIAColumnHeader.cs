using System.Windows.Forms;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Peripheries;

namespace BelneVel.FileServices.ErrorView
{
	/// <summary>
	/// A LANDALIA Colum header that shows its text in the current language
	/// </summary>
	public class LANDALIAColumnHeader : ColumnHeader
	{
		/// <summary>
		/// Key into the "SystemDisplay" language table, not display text.
		/// </summary>
		private string dbKey;

		#region 'Standard' constructors
		/// <summary>
		/// Constructor for LANDALIAColumnHeader
		/// </summary>
		public LANDALIAColumnHeader()
		{
		}

		/// <summary>
		/// Constructor for LANDALIAColumnHeader
		/// </summary>
		public LANDALIAColumnHeader(string dbKey)
		{
			// Text is resolved at once. Call RefreshText again after a language change.
			this.dbKey = dbKey;
			RefreshText();
		}
		#endregion

		#region Properties
		public string DBKey
		{
			// Setting the key re-resolves the header text immediately.
			set
			{
				dbKey = value;
				this.RefreshText();
			}
			get	{return dbKey;}
		}
		#endregion

		public void RefreshText()
		{
			Text = LanguageString.Get(dbKey);
		}
	}
}
