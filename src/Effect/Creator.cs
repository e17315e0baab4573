/*
 * Spawns particles or nested effects described by one XML element, either all at once or one every
 * few frames, then dies. The constructor reads the kind, name, count, interval and optional
 * distributions. Update paces calls to Create, which samples the distributions and enqueues new
 * objects on Game.CreateEffects.
 */
using System;


using Microsoft.Xna.Framework;

using System.Xml;

using Microsoft.Xna.Framework.Graphics;





namespace MissionToDepths.Effect

{
    class Creator : EffectToken

    {

        static Random Rand = new Random();



        GameMain Game;

        Effect Parent;



        bool IsParticleCreator = true;

        string Name = "";



        bool IsFollowMode;

        int Num;

        int Interval;

        DistributionParameter RevDist;

        DistributionParameter RadDist;



        int Counter;



        public Creator(GameMain game, Effect parent, XmlNode node)

        {



            if (parent != null) { ID = parent.ID; }

            Game = game;

            Parent = parent;



            // Any element name other than the two creator kinds throws.
            if (node.Name == "particleCreator") { IsParticleCreator = true; }
            else if (node.Name == "effectCreator") { IsParticleCreator = false; }

            else
            {

                throw new NotSupportedException("Spell error in Creator definition!");

            }



            Name = node.Attributes["Name"].Value;

            if (node.Attributes.GetNamedItem("Follow") != null)
                IsFollowMode = node.Attributes["Follow"].Value == "true";

            Num = Convert.ToInt32(node.Attributes["Num"].Value);

            Interval = Convert.ToInt32(node.Attributes["Interval"].Value);



            XmlNodeList nodes;

            // A radius or revAngle child is parsed only when exactly one exists; otherwise the
            // field keeps its default.
            if ((nodes = node.SelectNodes("radius")).Count == 1)
            {

                RadDist = new DistributionParameter(nodes[0]);

            }

            if ((nodes = node.SelectNodes("revAngle")).Count == 1)
            {

                RevDist = new DistributionParameter(nodes[0]);

            }



        }



        public override void Update()
        {

            // An Interval of 0 means a burst: all Num objects are created in one update.
            if (Interval == 0)
            {

                for (int i = 0; i < Num; i++)
                {

                    Create();

                }

                Die();

            }

            else
            {

                // With Num 3 and Interval 5, objects are created at Counter 0, 5 and 10. At 10 the
                // quotient 2 equals Num - 1, so the creator dies.
                if (Counter % Interval == 0)
                {

                    Create();

                    if (Counter / Interval == Num - 1)
                    {

                        Die();

                    }

                }

                Counter++;

            }

        }



        private void Create()
        {

            // Particles use additive blending and get only the sampled angle, while effects also
            // get a sampled radius.
            if (IsParticleCreator)
                Game.CreateEffects.Enqueue(new Particle(Game, Parent, IsFollowMode, BlendState.Additive, Name, CalcDistribution(RevDist)));

            else
                Game.CreateEffects.Enqueue(new Effect(Game, Parent, null, IsFollowMode, Name, CalcDistribution(RadDist), CalcDistribution(RevDist)));

        }



        private static float CalcDistribution(DistributionParameter parameter)

        {

            // Any type other than Gauss or Uniform returns Center unchanged.
            switch (parameter.Type)
            {

                case Distribution.Gauss:

                    return CalcGauss(parameter.Center, parameter.Parameter);

                case Distribution.Uniform:

                    return CalcUniform(parameter.Center, parameter.Parameter);

                default:

                    return parameter.Center;

            }

        }



        private static float CalcGauss(float center, float sigma)

        {

            //Generate normally distributed random number (by Box-Muller method)

            double u1 = Rand.NextDouble();

            double u2 = Rand.NextDouble() * Math.PI * 2;

            // Here r = sqrt(-2 ln u1), and it is multiplied by the sine of a uniform angle to give
            // a standard normal sample. With center 10, sigma 2 and r·sin 0.5, the result is 11.
            double r = Math.Sqrt(-2 * Math.Log(u1));

            double theta = Math.Sin(u2);



            //Use sigma and center    

            return (sigma * (float)(r * theta) + center);

        }



        private static float CalcUniform(float center, float band)

        {

            // The result is uniform over [center - band/2, center + band/2), so center 10 and band
            // 4 give 8 up to 12.
            return band * (float)(Rand.NextDouble() - 0.5) + center;

        }



    }



    struct DistributionParameter
    {

        public Distribution Type;

        public float Center;

        public float Parameter;



        public DistributionParameter(XmlNode node)

        {

            // A struct constructor must assign every field before returning, including on the
            // early return for a null node.
            Type = Distribution.None;

            Parameter = 0;

            Center = 0;

            if (node == null) { return; }

            if (node.ChildNodes.Count != 0)
            {

                // Only the first child decides the distribution; any other name leaves None. The
                // Center attribute is required either way.
                switch (node.ChildNodes[0].Name)
                {

                    case "gauss":

                        Type = Distribution.Gauss;

                        Parameter = Convert.ToSingle(node.ChildNodes[0].Attributes["Sigma"].Value);

                        break;

                    case "uniform":

                        Type = Distribution.Uniform;

                        Parameter = Convert.ToSingle(node.ChildNodes[0].Attributes["Band"].Value);

                        break;

                }

            }

            else
            {

                Type = Distribution.None;

            }



            Center = Convert.ToSingle(node.Attributes["Center"].Value);

        }

    }

}
