using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

// GamePadHelper is an attempt at creating a list of GamePadKeys that change when the key is pressed (rather than
// have several GetState() types accessible like the Chase sample code does, which is essentially repetitive code)

namespace Tower
{
    public class GamePads
    {
        /// <summary>
        /// Indexed by PlayerIndex cast to int, so One through Four map to slots 0 to 3 and every
        /// index has a helper.
        /// </summary>
        public GamePadHelper this[PlayerIndex player] { get { return gamePads[(int)player]; } }

        private GamePadHelper[] gamePads = { new GamePadHelper(PlayerIndex.One), new GamePadHelper(PlayerIndex.Two), new GamePadHelper(PlayerIndex.Three), new GamePadHelper(PlayerIndex.Four)};

        /// <summary>
        /// Call once per frame so each helper's pressed state reflects this frame's change from the
        /// last.
        /// </summary>
        public void Update(Game game)
        {
            foreach (var e in gamePads)
            {
                e.Update(game);
            }
        }
    }
}
