// Stand-in for XNA's GamerServices namespace, which MonoGame lacks; nothing in it is called.
namespace Microsoft.Xna.Framework.GamerServices { }
