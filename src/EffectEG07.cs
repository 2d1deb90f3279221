//
// An example of XNA 4.0 Shader usage
//

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Eg07
{
    // class to initialise an FX file and provide named access to relevant parameters
    // this way our main class dpes not need to know which techniques and parameters are in the effect framework

    // see http://msdn.microsoft.com/en-us/library/bb976382.aspx

    public class EffectEG07
    {
        // the effect given to the constructor
        Effect e;

        /// <summary>
        /// The wrapped Effect; callers set parameters through the fields below and pick a technique
        /// from it.
        /// </summary>
        public Effect FX { get { return e; } }
        /// <summary>
        /// Each technique field holds whatever the FX file defines under the looked-up name.
        /// </summary>
        public EffectTechnique def, shadow, shadowbump, shadowbumpanimated, sky,helper;
        /// <summary>
        /// Each parameter field is filled by a string lookup on the effect, so a name that differs
        /// from the FX file leaves that field unusable.
        /// </summary>
        public EffectParameter WorldViewProj, World, LightPos, DepthScale,
            WorldView, ViewPos, LightViewProj, LightMap, Pcf,
            ViewToLightProj, LightDirVS, Shadowmap,
            TexImage, TexScale, DepthBias, BackProjectionCut,
            Ambient, Diffuse, Specular, Gloss, ShMapX, ShMapY,
            BumpMap, sBumpTexX, sBumpTexY, Shadowmapping,Time,EnvMap;
       
        /// <summary>
        /// All lookups happen once here so per-frame code can set values without repeating string
        /// searches.
        /// </summary>
        public EffectEG07(Effect _e)
        {

            e = _e;

            // get access to all relevant FX parameter in the FX file
            WorldViewProj = e.Parameters["WorldViewProj"];
            World = e.Parameters["World"];
            // Several C# names differ from the FX names, e.g. LightPos reads "lightPos" and
            // TexImage reads "Texture".
            LightPos = e.Parameters["lightPos"];
            DepthScale = e.Parameters["depthScale"];
            WorldView = e.Parameters["WorldView"];
            ViewPos = e.Parameters["viewPos"];
            LightViewProj = e.Parameters["LightViewProj"];
            LightMap = e.Parameters["lightMap"];
            Pcf = e.Parameters["pcf"];
            ViewToLightProj = e.Parameters["ViewToLightProj"];
            LightDirVS = e.Parameters["LightDirVS"];
            Shadowmap = e.Parameters["shadowmap"];
            TexImage = e.Parameters["Texture"];
            TexScale = e.Parameters["texScale"];
            DepthBias = e.Parameters["depthBias"];
            BackProjectionCut = e.Parameters["backProjectionCut"];
            Ambient = e.Parameters["ambient"];
            Diffuse = e.Parameters["diffuse"];
            Specular = e.Parameters["specular"];
            Gloss = e.Parameters["gloss"];
            ShMapX = e.Parameters["sMapX"];
            ShMapY = e.Parameters["sMapY"];
            BumpMap = e.Parameters["BumpMap"];
            sBumpTexX = e.Parameters["sBumpTexX"];
            sBumpTexY = e.Parameters["sBumpTexY"];
            Shadowmapping = e.Parameters["shadowmapping"];
            Time = e.Parameters["time"];
            EnvMap = e.Parameters["EnvMap"];
            
            // and all techniques
            def = e.Techniques["def"];
            shadow = e.Techniques["shadow"];
            shadowbumpanimated = e.Techniques["shadowbumpanimated"];
            shadowbump = e.Techniques["shadowbump"];
            sky = e.Techniques["sky"];
            helper = e.Techniques["helper"];
        }

        

    }
    }
