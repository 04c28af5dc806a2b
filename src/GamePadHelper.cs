/*
 * Reads one player's gamepad and, for player one, the keyboard as well, and turns them into button
 * edge flags and clamped stick values. All helpers share a static frame counter, advanced by a
 * FrameEnd component that the first Update adds to the game. Each helper polls at most once per
 * counter value, moving its current states into the last ones before reading new ones. Update has
 * to run in a frame before that frame's flags and axes are read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Tower
{
    /// <summary>
    /// One player's pad. Player one also reads the keyboard, mapped to pad input through a Keymap.
    /// The Pressed flags are true in the frame a button goes down, and a second Update in the same
    /// frame keeps them; a frame ends when the game's components update, after the screen.
    /// </summary>
    public class GamePadHelper
    {
        class FrameEnd : GameComponent
        {
            public FrameEnd(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                frame++;
            }
        }

        /// <summary>
        /// Starts at 0 while polledFrame starts at -1, so every new helper polls on its first
        /// Update.
        /// </summary>
        static int frame = 0;
        /// <summary>
        /// The first Update of any helper creates it and adds it to that call's game; later calls
        /// see it non-null and add nothing.
        /// </summary>
        static FrameEnd frameEnd = null;
        /// <summary>
        /// Shared by all helpers, though only player one ever has keys down.
        /// </summary>
        static Keymap keymap = CreateKeymap();

        PlayerIndex player;
        int polledFrame;
        GamePadState pad;
        GamePadState lastPad;
        KeyboardState keys;
        KeyboardState lastKeys;

        public GamePadHelper(PlayerIndex index)
        {
            player = index;
            polledFrame = -1;
        }

        /// <summary>
        /// The D-pad sits on I, K, J and L and the left stick on the arrow keys, so the arrows move
        /// ThumbStickLeft rather than setting UpPressed or DownPressed.
        /// </summary>
        static Keymap CreateKeymap()
        {
            Keymap map = new Keymap();
            map.Add(GamePadKeys.Start, Keys.Enter);
            map.Add(GamePadKeys.Back, Keys.Escape);
            map.Add(GamePadKeys.A, Keys.A);
            map.Add(GamePadKeys.B, Keys.B);
            map.Add(GamePadKeys.X, Keys.X);
            map.Add(GamePadKeys.Y, Keys.Y);
            map.Add(GamePadKeys.Up, Keys.I);
            map.Add(GamePadKeys.Down, Keys.K);
            map.Add(GamePadKeys.Left, Keys.J);
            map.Add(GamePadKeys.Right, Keys.L);
            map.Add(GamePadKeys.LeftTrigger, Keys.Q);
            map.Add(GamePadKeys.RightTrigger, Keys.E);
            map.Add(GamePadKeys.ThumbstickLeftXMin, Keys.Left);
            map.Add(GamePadKeys.ThumbstickLeftXMax, Keys.Right);
            map.Add(GamePadKeys.ThumbstickLeftYMin, Keys.Down);
            map.Add(GamePadKeys.ThumbstickLeftYMax, Keys.Up);
            map.Add(GamePadKeys.ThumbstickRightXMin, Keys.Z);
            map.Add(GamePadKeys.ThumbstickRightXMax, Keys.C);
            map.Add(GamePadKeys.ThumbstickRightYMin, Keys.F);
            map.Add(GamePadKeys.ThumbstickRightYMax, Keys.R);
            return map;
        }

        public void Update(Game game)
        {
            if (frameEnd == null)
            {
                frameEnd = new FrameEnd(game);
                game.Components.Add(frameEnd);
            }
            if (polledFrame == frame)
            {
                return;
            }
            polledFrame = frame;
            // Pressed compares against these last states; a repeat call in the same frame returns
            // before this shift, so the flags survive it.
            lastPad = pad;
            lastKeys = keys;
            pad = GamePad.GetState(player);
            // No key is down in an empty KeyboardState, so the keymap affects player one only.
            keys = (player == PlayerIndex.One) ? Keyboard.GetState() : new KeyboardState();
        }

        public bool IsConnected()
        {
            return pad.IsConnected || player == PlayerIndex.One;
        }

        bool Down(GamePadState p, KeyboardState k, Buttons button, GamePadKeys key)
        {
            return p.IsButtonDown(button) || k.IsKeyDown(keymap.Get(key));
        }

        /// <summary>
        /// The edge is taken on the combined state: with pad A held last frame and key A pressed
        /// now, both Down calls are true and APressed stays false.
        /// </summary>
        bool Pressed(Buttons button, GamePadKeys key)
        {
            return Down(pad, keys, button, key) && !Down(lastPad, lastKeys, button, key);
        }

        /// <summary>
        /// Each mapped key adds a full unit before clamping to -1..1: stick 0.4 with the max key
        /// down gives 1.4, clamped to 1, and both keys down cancel to 0.4.
        /// </summary>
        float Axis(float stick, GamePadKeys min, GamePadKeys max)
        {
            if (keys.IsKeyDown(keymap.Get(min)))
            {
                stick -= 1f;
            }
            if (keys.IsKeyDown(keymap.Get(max)))
            {
                stick += 1f;
            }
            return MathHelper.Clamp(stick, -1f, 1f);
        }

        public bool APressed { get { return Pressed(Buttons.A, GamePadKeys.A); } }
        public bool BPressed { get { return Pressed(Buttons.B, GamePadKeys.B); } }
        public bool XPressed { get { return Pressed(Buttons.X, GamePadKeys.X); } }
        public bool YPressed { get { return Pressed(Buttons.Y, GamePadKeys.Y); } }
        public bool StartPressed { get { return Pressed(Buttons.Start, GamePadKeys.Start); } }
        public bool UpPressed { get { return Pressed(Buttons.DPadUp, GamePadKeys.Up); } }
        public bool DownPressed { get { return Pressed(Buttons.DPadDown, GamePadKeys.Down); } }
        public bool LeftTriggerPressed { get { return Pressed(Buttons.LeftTrigger, GamePadKeys.LeftTrigger); } }
        public bool RightTriggerPressed { get { return Pressed(Buttons.RightTrigger, GamePadKeys.RightTrigger); } }

        public float ThumbStickLeftX { get { return Axis(pad.ThumbSticks.Left.X, GamePadKeys.ThumbstickLeftXMin, GamePadKeys.ThumbstickLeftXMax); } }
        public float ThumbStickLeftY { get { return Axis(pad.ThumbSticks.Left.Y, GamePadKeys.ThumbstickLeftYMin, GamePadKeys.ThumbstickLeftYMax); } }
        public float ThumbStickRightX { get { return Axis(pad.ThumbSticks.Right.X, GamePadKeys.ThumbstickRightXMin, GamePadKeys.ThumbstickRightXMax); } }
        public float ThumbStickRightY { get { return Axis(pad.ThumbSticks.Right.Y, GamePadKeys.ThumbstickRightYMin, GamePadKeys.ThumbstickRightYMax); } }
    }
}
