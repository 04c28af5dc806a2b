// Stand-in for the Farseer Physics engine, which no package registry serves: only the members
// that the game calls. There is no gravity and no collision response, so nothing moves by
// itself. A step reports overlaps to the fixtures that handle OnCollision, and lets bodies fall
// asleep after half a second of stepped time. Texture outlines are the bounding rectangle of
// the solid pixels, cut into triangles.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics
{
    public static class Settings
    {
        /// <summary>
        /// Step reads neither count, while Farseer's solver runs this many velocity and position
        /// iterations.
        /// </summary>
        public static int VelocityIterations = 8;
        public static int PositionIterations = 3;
    }
}

// Named in using lines of the game; nothing in them is called.
namespace FarseerPhysics.SamplesFramework { }
namespace FarseerPhysics.Controllers { }
namespace FarseerPhysics.Collision.Shapes { }
namespace FarseerPhysics.Dynamics.Joints { }

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
    }
}

namespace FarseerPhysics.Dynamics
{
    [Flags]
    public enum Category
    {
        None = 0,
        Cat1 = 1,
        Cat2 = 2,
        Cat3 = 4,
        Cat4 = 8,
        Cat5 = 16,
        All = int.MaxValue
    }

    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic
    }

    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public class World
    {
        public const float TIME_TO_SLEEP = 0.5f;

        public Vector2 Gravity;
        internal List<Body> Bodies = new List<Body>();

        public World(Vector2 gravity)
        {
            Gravity = gravity;
        }

        public void Clear()
        {
            Bodies.Clear();
        }

        public void RemoveBody(Body body)
        {
            Bodies.Remove(body);
        }

        /// <summary>
        /// Calls a fixture's OnCollision once when it starts to overlap a fixture of another body
        /// and the two bodies' categories collide both ways. A handler may remove bodies.
        /// </summary>
        public void Step(float dt)
        {
            Body[] bodies = Bodies.ToArray();
            foreach (Body body in bodies)
            {
                body.Sleep(dt);
            }
            foreach (Body body in bodies)
            {
                foreach (Fixture fixture in body.FixtureList)
                {
                    if (fixture.OnCollision == null)
                    {
                        continue;
                    }
                    foreach (Body other in bodies)
                    {
                        foreach (Fixture otherFixture in other.FixtureList)
                        {
                            if (other == body || !Bodies.Contains(body) || !Bodies.Contains(other))
                            {
                                continue;
                            }
                            // Every pair is tested, static or asleep alike; Farseer makes contacts
                            // only where at least one body is dynamic and does not update pairs
                            // whose bodies are both asleep.
                            if (!body.CollidesWithBody(other) || !fixture.Overlaps(otherFixture))
                            {
                                fixture.Touching.Remove(otherFixture);
                                continue;
                            }
                            if (!fixture.Touching.Contains(otherFixture))
                            {
                                fixture.Touching.Add(otherFixture);
                                // The handler's return value is ignored here; in Farseer,
                                // returning false disables the contact.
                                fixture.OnCollision(fixture, otherFixture, new Contact());
                            }
                        }
                    }
                }
            }
        }
    }

    public class Body
    {
        internal List<Fixture> FixtureList = new List<Fixture>();
        Vector2 position;
        bool awake = true;
        float sleepTime;

        public float Rotation;
        public BodyType BodyType;
        public float Friction;
        public float Restitution;
        public float AngularVelocity;
        public Vector2 LinearVelocity;
        public Category CollisionCategories = Category.Cat1;
        public Category CollidesWith = Category.All;
        public bool IgnoreGravity;

        /// <summary>
        /// Placing a body wakes it.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; Awake = true; }
        }

        public bool Awake
        {
            get { return awake; }
            // Putting a body to sleep leaves its velocities here; Farseer's setter also zeroes
            // linear and angular velocity then.
            set { awake = value; sleepTime = 0; }
        }

        internal void Sleep(float dt)
        {
            // Sleep time grows whatever the body's speed; Farseer adds to it only while the
            // velocities stay under its sleep tolerances and resets it otherwise.
            sleepTime += dt;
            if (sleepTime >= World.TIME_TO_SLEEP)
            {
                awake = false;
            }
        }

        internal bool CollidesWithBody(Body other)
        {
            return (CollisionCategories & other.CollidesWith) != 0 && (other.CollisionCategories & CollidesWith) != 0;
        }
    }

    public class Fixture
    {
        public object UserData;
        public OnCollisionEventHandler OnCollision;
        internal List<Fixture> Touching = new List<Fixture>();
        Body body;
        Vertices shape;
        float radius;

        /// <summary>
        /// A polygon in the body's frame, or a single point with a radius for a circle.
        /// </summary>
        internal Fixture(Body body, Vertices shape, float radius)
        {
            this.body = body;
            this.shape = shape;
            this.radius = radius;
            body.FixtureList.Add(this);
        }

        List<Vector2> WorldPoints()
        {
            Matrix rotation = Matrix.CreateRotationZ(body.Rotation);
            List<Vector2> points = new List<Vector2>();
            foreach (Vector2 point in shape)
            {
                points.Add(body.Position + Vector2.Transform(point, rotation));
            }
            return points;
        }

        internal bool Overlaps(Fixture other)
        {
            List<Vector2> a = WorldPoints();
            List<Vector2> b = other.WorldPoints();
            if (a.Count == 1 && b.Count == 1)
            {
                return Vector2.Distance(a[0], b[0]) <= radius + other.radius;
            }
            if (a.Count == 1)
            {
                return other.Overlaps(this);
            }
            if (b.Count == 1)
            {
                return !Separated(a, b) || EdgeDistance(a, b[0]) <= other.radius;
            }
            return !Separated(a, b) && !Separated(b, a);
        }

        /// <summary>
        /// True when an edge normal of the convex polygon splits it from the other points.
        /// </summary>
        static bool Separated(List<Vector2> polygon, List<Vector2> others)
        {
            for (int i = 0; i < polygon.Count; i++)
            {
                Vector2 edge = polygon[(i + 1) % polygon.Count] - polygon[i];
                Vector2 axis = new Vector2(-edge.Y, edge.X);
                float minA = float.MaxValue, maxA = float.MinValue, minB = float.MaxValue, maxB = float.MinValue;
                foreach (Vector2 p in polygon)
                {
                    minA = Math.Min(minA, Vector2.Dot(p, axis));
                    maxA = Math.Max(maxA, Vector2.Dot(p, axis));
                }
                foreach (Vector2 p in others)
                {
                    minB = Math.Min(minB, Vector2.Dot(p, axis));
                    maxB = Math.Max(maxB, Vector2.Dot(p, axis));
                }
                if (maxA < minB || maxB < minA)
                {
                    return true;
                }
            }
            return false;
        }

        static float EdgeDistance(List<Vector2> polygon, Vector2 p)
        {
            float best = float.MaxValue;
            for (int i = 0; i < polygon.Count; i++)
            {
                Vector2 a = polygon[i];
                Vector2 ab = polygon[(i + 1) % polygon.Count] - a;
                float t = MathHelper.Clamp(Vector2.Dot(p - a, ab) / ab.LengthSquared(), 0f, 1f);
                best = Math.Min(best, Vector2.Distance(p, a + t * ab));
            }
            return best;
        }
    }
}

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        public static Body CreateBody(World world)
        {
            Body body = new Body();
            world.Bodies.Add(body);
            return body;
        }

        /// <summary>
        /// Density is dropped here and in AttachCircle, so bodies get no mass; Farseer derives each
        /// fixture's mass from it.
        /// </summary>
        public static Body CreateCompoundPolygon(World world, List<Vertices> list, float density)
        {
            return CreateCompoundPolygon(world, list, density, null);
        }

        /// <summary>
        /// Every fixture carries the user data.
        /// </summary>
        public static Body CreateCompoundPolygon(World world, List<Vertices> list, float density, object userData)
        {
            Body body = CreateBody(world);
            foreach (Vertices vertices in list)
            {
                new Fixture(body, vertices, 0f).UserData = userData;
            }
            return body;
        }
    }

    public static class FixtureFactory
    {
        public static Fixture AttachCircle(float radius, float density, Body body)
        {
            return new Fixture(body, new Vertices { Vector2.Zero }, radius);
        }
    }
}

namespace FarseerPhysics.Common
{
    public class Vertices : List<Vector2>
    {
        public void Scale(ref Vector2 value)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] = this[i] * value;
            }
        }
    }

    public static class PolygonTools
    {
        public static Vertices CreatePolygon(uint[] data, int width)
        {
            List<Vertices> outlines = CreatePolygon(data, width, 1.5f, 128, false, false);
            return outlines.Count > 0 ? outlines[0] : new Vertices();
        }

        /// <summary>
        /// The outline, in pixels, of the pixels whose alpha reaches alphaTolerance: their bounding
        /// rectangle. No outline when no pixel is solid.
        /// </summary>
        public static List<Vertices> CreatePolygon(uint[] data, int width, float hullTolerance, byte alphaTolerance, bool multiPartDetection, bool holeDetection)
        {
            // hullTolerance, multiPartDetection and holeDetection are ignored, so at most one
            // outline comes back; Farseer's tracer uses them and can return several parts.
            int minX = int.MaxValue, minY = int.MaxValue, maxX = -1, maxY = -1;
            for (int i = 0; i < data.Length; i++)
            {
                if ((data[i] >> 24) >= alphaTolerance)
                {
                    minX = Math.Min(minX, i % width);
                    maxX = Math.Max(maxX, i % width);
                    minY = Math.Min(minY, i / width);
                    maxY = Math.Max(maxY, i / width);
                }
            }
            List<Vertices> outlines = new List<Vertices>();
            if (maxX >= 0)
            {
                outlines.Add(new Vertices { new Vector2(minX, minY), new Vector2(maxX + 1, minY),
                    new Vector2(maxX + 1, maxY + 1), new Vector2(minX, maxY + 1) });
            }
            return outlines;
        }
    }
}

namespace FarseerPhysics.Common.Decomposition
{
    public static class BayazitDecomposer
    {
        /// <summary>
        /// Cuts a simple polygon into convex pieces (triangles) by clipping its ears.
        /// </summary>
        public static List<Vertices> ConvexPartition(Vertices vertices)
        {
            // Farseer's Bayazit decomposer merges into convex polygons of up to its maximum vertex
            // count; here every piece is a triangle.
            List<Vertices> pieces = new List<Vertices>();
            List<Vector2> left = new List<Vector2>(vertices);
            float winding = 0;
            for (int i = 0; i < left.Count; i++)
            {
                winding += Cross(left[i], left[(i + 1) % left.Count]);
            }
            while (left.Count > 3)
            {
                int ear = -1;
                for (int i = 0; i < left.Count && ear < 0; i++)
                {
                    Vector2 a = left[(i + left.Count - 1) % left.Count], b = left[i], c = left[(i + 1) % left.Count];
                    if (Cross(b - a, c - b) * winding <= 0)
                    {
                        continue;
                    }
                    ear = i;
                    foreach (Vector2 p in left)
                    {
                        if (p != a && p != b && p != c && Cross(b - a, p - a) * winding >= 0
                            && Cross(c - b, p - b) * winding >= 0 && Cross(a - c, p - c) * winding >= 0)
                        {
                            ear = -1;
                        }
                    }
                }
                if (ear < 0)
                {
                    break;
                }
                pieces.Add(new Vertices { left[(ear + left.Count - 1) % left.Count], left[ear], left[(ear + 1) % left.Count] });
                left.RemoveAt(ear);
            }
            if (left.Count == 3)
            {
                pieces.Add(new Vertices { left[0], left[1], left[2] });
            }
            return pieces;
        }

        static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }
    }
}
