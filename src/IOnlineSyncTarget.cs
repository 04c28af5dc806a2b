#if XBOX360
using Microsoft.Xna.Framework.GamerServices;
#endif
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;

namespace Tower
{
    #region Delegates
    public delegate void AfterStopDelegate();
    #endregion Delegates

    #region GamePadButtons enum
    /// <summary>
    /// This enum defines the verious game pad buttons and analog 
    /// controls in the Xbox controller. Keyboard input is mapped
    /// to game pad input. 
    /// </summary>
    public enum GamePadKeys
    {
        #region GamePad buttons
        Start,
        Back,

        A,
        B,
        X,
        Y,

        Up,
        Down,
        Left,
        Right,

        LeftTrigger,
        RightTrigger,

        LeftShoulder,
        RightShoulder,
        #endregion

        #region Analog controls ranges
        ThumbstickLeftXMin,
        ThumbstickLeftXMax,
        ThumbstickLeftYMin,
        ThumbstickLeftYMax,

        ThumbstickRightXMin,
        ThumbstickRightXMax,
        ThumbstickRightYMin,
        ThumbstickRightYMax
        #endregion
    }
    public interface IOnlineSyncTarget
    {
        void startSynchronization();
        void endSynchronization();

        void prepareForSending();

        bool writeTransferRecord(PacketWriter writer);

        bool readTransferRecord(PacketReader reader);
    }
    #endregion
}
