using System.Linq;

namespace Tower
{
    /// <summary>
    /// Messenger is a base class that defines interfaces that other classes can implement
    /// to receive informations from Sprites, Objects, and Other Cameras
    /// </summary>
	public class Messenger
    {
		// for move camera flag
		public const int Flag_MoveCamera = 1;
	
		// for closing
		public const int Flag_Close = 1;
	/// custom function
    public virtual void ButtonClicked(int button, Messenger clicker)
    {

    }

    /// <summary>
    /// Receives the outcome of a yes/no confirmation; passParam gives back the value given when it
    /// was asked.
    /// </summary>
    public virtual void SureResult(bool bResult, int passParam)
    {

    }

	}
}
