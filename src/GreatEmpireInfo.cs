/*
 * Plain data holder that pairs a gamer tag with a count of areas; it has no methods or logic of
 * its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;

namespace Tower
{
    public class GreatEmpireInfo
    {
        public int  NumAreas;
        public String GamerTag;


    }
}
