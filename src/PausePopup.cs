/*
 * Shows a pause or end-of-level menu over a full-screen picture, with entries chosen by three
 * things: whether the level is finished, whether trial mode offers buying, and whether play was
 * continued. UpdateSelections rebuilds the rows and one index field per action on every Update.
 * PassButtonPress compares the highlighted row with those indexes to pick an action. The Controls
 * row fades a controls image in over the menu, and a confirm or back press fades it out again. A
 * short timer blocks input right after construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Tower
{
    public class PausePopup : SelectionPopup
    {
        private ImagePlayer imagePlayer;
        private int topheight;

        private bool bShowingControls;
        private float controlsAmt;

        private int restartIdx;
        private int restoreIdx;
        private int buyIdx;
        private int exitIdx;
        private int controlsIdx;

        private int playIdx;

        private Texture2D topPic;
        private int finished;

        private bool bFinished;
        private bool bContinued;

        private string scoreString;

        private float pressTimer;

        /// <summary>
        /// The finished flag picks the box size: margin 320 gives a 400 by 80 area, and margin 170
        /// gives 400 by 380.
        /// </summary>
        public PausePopup(Texture2D top, bool bFin, bool bCont)
        {
            topheight = 230;
            topPic = top;
            title = "";
            UpdateSelections();
            if (bFin)
            {
                SetCentreAndMargin(440, 320);
            }
            else
            {
                SetCentreAndMargin(440, 170);
            }
            // Presses are ignored until Update has subtracted this 0.01 s, which takes at least
            // one Update with nonzero elapsed time.
            pressTimer = 0.01f;
            controlsAmt = 0.0f;
            bFinished = bFin;
            bContinued = bCont;
        }

        /// <summary>
        /// Each layout has fixed rows. Actions a layout lacks get negative indexes, which never
        /// equal the highlighted row because SelectionPopup wraps it into 0 to numSelections - 1.
        /// </summary>
        private void UpdateSelections()
        {
            if (bFinished)
            {
                SetNumberOfLines(2);
                numSelections = 2;

                lines[0] = "New Area";
                lines[1] = "Continue Tower";

                restoreIdx = -1;
                restartIdx = -1;
                controlsIdx = -2;
                buyIdx = -3;
                exitIdx = 0;
                playIdx = 1;

                return;
            }

            // The trial layout adds a Buy row at 4, which pushes the last row to 5. It also resets
            // the margin to 150 each time it runs, replacing the constructor's choice.
            if (Guide.IsTrialMode && PlayerIndexExtensions.ShowBuy())
            {
                SetNumberOfLines(6);
                numSelections = 6;
                // Here and in the non-trial branch, a continued game puts the map row first and
                // resuming last, and otherwise resuming is first and Exit last. exitIdx and
                // playIdx follow whichever rows carry those actions.
                if (bContinued)
                {
                    lines[0] = "Return To Map";
                    lines[5] = "Continue Playing";
                    exitIdx = 0;
                    playIdx = 5;
                }
                else
                {
                    lines[0] = "Continue Playing";
                    lines[5] = "Exit";
                    exitIdx = 5;
                    playIdx = 0;
                }
                lines[1] = "Restore Tower";
                lines[2] = "Restart";
                lines[3] = "Controls";
                lines[4] = "Buy";

                restoreIdx = 1;
                restartIdx = 2;
                controlsIdx = 3;
                buyIdx = 4;

                SetCentreAndMargin(440, 150);
            }
            else
            {
                SetNumberOfLines(5);
                numSelections = 5;
                if (bContinued)
                {
                    lines[0] = "Return To Map";
                    lines[4] = "Continue Playing";
                    exitIdx = 0;
                    playIdx = 4;
                }
                else
                {
                    lines[0] = "Continue Playing";
                    lines[4] = "Exit";
                    exitIdx = 4;
                    playIdx = 0;
                }
                lines[1] = "Restore Tower";
                lines[2] = "Restart";
                lines[3] = "Controls";

                restoreIdx = 1;
                restartIdx = 2;
                buyIdx = -1;
                controlsIdx = 3;
            }
        }


        /// <summary>
        /// Returns true for the Restore, Restart and resume rows, and for Start or B while the
        /// controls image is hidden. While a child popup is open, the base class handles the press
        /// instead.
        /// </summary>
        public override bool PassButtonPress(int button, GameTime gameTime)
        {
            if (pressTimer > 0.0f)
                return false;

            if (nextPopup != null)
            {
                return base.PassButtonPress(button, gameTime);
            }

            if (button == Button.ButtonType_Start || button == Button.ButtonType_B)
            {
                // Start or B over the controls image only hides it. The press then fails the later
                // checks, which need A, and returns false.
                if (bShowingControls)
                {
                    bShowingControls = false;
                }
                else
                {
                    return true;
                }
            }

            // A over the controls image just hides it, so the same press does not also activate
            // the highlighted row.
            if (button == Button.ButtonType_A && bShowingControls)
            {
                bShowingControls = false;
                return false;
            }

            if (numSelections > 0 && !bShowingControls && button == Button.ButtonType_A)
            {
                if (currentSelected == restoreIdx)
                {
                    G.MainScreen.LoadObjects();
                    return true;
                }
                if (currentSelected == restartIdx)
                {
                    G.MainScreen.RemoveAllObjects();
                    return true;
                }
                if (currentSelected == controlsIdx)
                {
                    bShowingControls = true;
                    return false;
                }
                if (currentSelected == exitIdx)
                {
                    G.MainScreen.ReturnToMap();
                    return false;
                }
                if (currentSelected == buyIdx)
                {
                    G.TheGame.Purchase(false);
                    return false;
                }
                if (currentSelected == playIdx)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilding the rows here keeps the rows and indexes in step with the current trial state
        /// on every frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateSelections();
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (pressTimer > 0.0f)
            {
                pressTimer -= elapsedSeconds;
            }

            if (bShowingControls)
            {
                // controlsAmt moves 1.5 per second toward 1 or 0 and is clamped at both ends, so a
                // full fade takes about 0.67 s.
                controlsAmt += 1.5f * elapsedSeconds;
                if (controlsAmt > 1.0f)
                {
                    controlsAmt = 1.0f;
                }
            }
            else
            {
                controlsAmt -= 1.5f * elapsedSeconds;
                if (controlsAmt < 0.0f)
                {
                    controlsAmt = 0.0f;
                }
            }
            base.Update(gameTime);
        }



        /// <summary>
        /// Draws the picture across 1280 by 720, then the menu, then the controls image with alpha
        /// taken from controlsAmt. For example, 0.5 becomes alpha 127 after the byte cast.
        /// </summary>
        public override void Render(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Rectangle top = new Rectangle(0, 0, 1280, 720);
            spriteBatch.Draw(topPic, top, new Color(255, 255, 255, 255));
            base.Render(spriteBatch, gameTime);
            if (controlsAmt > 0.0f)
            {
                byte amt = (byte)(controlsAmt * 255.0f);
                spriteBatch.Draw(Images.ControlsImage, top, new Color(255, 255, 255, (int)amt));
            }
        }
    }
}
