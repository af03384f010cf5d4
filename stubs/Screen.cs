// Stand-in for the game's renderer: a real MonoGame GraphicsDevice (under Xvfb here), plain white
// textures for the game's sprite sheets (callers tint them), and a monospace SpriteFont built from
// font.png, a strip of the printable ASCII characters from ' ' to '~' in cells of one width.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewValley;

namespace StardewModdingAPI
{
    public static class Screen
    {
        public const int Width = 1400;
        public const int Height = 1040;

        /// <summary>Makes the device, textures and fonts; GL work must then stay on this thread.</summary>
        internal static void Create()
        {
            Game1.graphics = new GraphicsDeviceManager(new Game())
            {
                PreferredBackBufferWidth = Width,
                PreferredBackBufferHeight = Height
            };
            ((IGraphicsDeviceManager)Game1.graphics).CreateDevice();
            GraphicsDevice device = Game1.graphics.GraphicsDevice;

            var white = new Texture2D(device, 1, 1);
            white.SetData(new[] { Color.White });
            Game1.mouseCursors = Game1.fadeToBlackRect = Game1.staminaRect = white;

            Texture2D strip = Texture2D.FromFile(device, Path.Combine(AppContext.BaseDirectory, "font.png"));
            const int count = '~' - ' ' + 1;
            int cell = strip.Width / count;
            var glyphs = new List<Rectangle>();
            var cropping = new List<Rectangle>();
            var characters = new List<char>();
            var kerning = new List<Vector3>();
            for (int i = 0; i < count; i++)
            {
                glyphs.Add(new Rectangle(i * cell, 0, cell, strip.Height));
                cropping.Add(new Rectangle(0, 0, cell, strip.Height));
                characters.Add((char)(' ' + i));
                kerning.Add(new Vector3(0, cell, 0));
            }
            Game1.dialogueFont = Game1.smallFont = new SpriteFont(strip, glyphs, cropping, characters, strip.Height, 0, kerning, '?');
        }

        /// <summary>Draws the active menu as a frame of the game would, and writes it to a PNG.</summary>
        public static void Save(string file)
        {
            using RenderTarget2D target = Draw(b => Game1.activeClickableMenu?.draw(b), Color.DarkOliveGreen);
            using FileStream stream = File.Create(file);
            target.SaveAsPng(stream, Width, Height);
        }

        /// <summary>A screen-sized target holding what the draw calls put on the background.</summary>
        public static RenderTarget2D Draw(Action<SpriteBatch> draw, Color background)
        {
            GraphicsDevice device = Game1.graphics.GraphicsDevice;
            var target = new RenderTarget2D(device, Width, Height);
            device.SetRenderTarget(target);
            device.Clear(background);
            using (var batch = new SpriteBatch(device))
            {
                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
                draw(batch);
                batch.End();
            }
            device.SetRenderTarget(null);
            return target;
        }
    }
}
