/*
 * Gives static access to one shared GamePads instance, which is refreshed through Update.
 */
namespace Tower
{
    public static class XInputHelper
    {

        static GamePads gamePads = new GamePads();

        public static void Update(Microsoft.Xna.Framework.Game game)
        {
            gamePads.Update(game);
        }

        public static GamePads GamePads { get { return gamePads; } }

    }
}
