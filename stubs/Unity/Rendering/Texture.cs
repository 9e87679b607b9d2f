// Stand-in for UnityEngine's Texture, Texture2D and Sprite: pixels are kept in memory, nothing is
// uploaded or drawn.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        readonly Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored, so only one level of pixels is kept, whereas Unity also makes mip
        /// levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            _pixels = new Color[width * height];
        }

        public TextureFormat format { get; }

        static Texture2D _white;

        /// <summary>A small all-white texture, made once.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (_white == null)
                {
                    _white = new Texture2D(4, 4);
                    for (int i = 0; i < _white._pixels.Length; i++) _white._pixels[i] = Color.white;
                }
                return _white;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            // A coordinate outside the texture is dropped here, while Unity clamps it or wraps it
            // around, depending on the texture's wrap mode.
            if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color;
        }

        /// <summary>Uploading to a GPU is not done here; the pixels are already kept.</summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
    }
}
