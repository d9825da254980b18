/*
 * Holds the saved setting that decides whether the error view shows its description pane.
 */
namespace BelneVel.FileServices.ErrorView
{
	public class ErrorViewConfig
	{
		public bool ShowDescription = true;
	}
}
