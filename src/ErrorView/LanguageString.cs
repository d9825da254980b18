/*
 * Static text lookup for the error view. Until a model is set, keys come back unchanged. After
 * that, text comes from SystemDisplay, and error descriptions come from CrossMeld under "M_" plus
 * the error number.
 */
using BelneVel.KRCModel;
using BelneVel.KRCModel.Peripheries;

namespace BelneVel.FileServices.ErrorView
{
	internal sealed class LanguageString
	{
        internal static IKRCModel krcModel;

		internal static string Get(string strDBKey, params string[] DBParams)
		{
			if (krcModel == null)
				return strDBKey;
			else
				return krcModel.Language.GetLanguageString("SystemDisplay", strDBKey, DBParams);
		}

        public LanguageString()
        {
        }

		internal static string GetErrorDescription(int error)
		{
			string strDBKey = "M_" + error.ToString();
			if (krcModel == null)
                return strDBKey;

            return krcModel.Language.GetLanguageString("CrossMeld", strDBKey);
		}
	}
}
