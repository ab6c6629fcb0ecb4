// Stand-in for TextMeshPro: a font asset that keeps the settings it was made with (nothing is
// rendered) and a text label whose text setter the plugin patches.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace TMPro
{
    public enum AtlasPopulationMode
    {
        Static = 0,
        Dynamic = 1
    }

    public class TMP_FontAsset : Object
    {
        public Font sourceFontFile;
        public FaceInfo faceInfo;
        public int atlasPadding;
        public int atlasWidth;
        public int atlasHeight;
        public GlyphRenderMode atlasRenderMode;
        public AtlasPopulationMode atlasPopulationMode;
        public bool isMultiAtlasTexturesEnabled;
        public List<TMP_FontAsset> fallbackFontAssetTable;

        public static TMP_FontAsset CreateFontAsset(Font font, int samplingPointSize, int atlasPadding, GlyphRenderMode renderMode, int atlasWidth, int atlasHeight, AtlasPopulationMode atlasPopulationMode, bool enableMultiAtlasSupport)
        {
            TMP_FontAsset asset = new TMP_FontAsset();
            asset.sourceFontFile = font;
            asset.faceInfo.pointSize = samplingPointSize;
            asset.faceInfo.scale = 1f;
            asset.atlasPadding = atlasPadding;
            asset.atlasRenderMode = renderMode;
            asset.atlasWidth = atlasWidth;
            asset.atlasHeight = atlasHeight;
            asset.atlasPopulationMode = atlasPopulationMode;
            asset.isMultiAtlasTexturesEnabled = enableMultiAtlasSupport;
            asset.fallbackFontAssetTable = new List<TMP_FontAsset>();
            return asset;
        }
    }

    public class TMP_Text : MonoBehaviour
    {
        private string m_text;

        public string text
        {
            get
            {
                return m_text;
            }
            // Kept out of line so that Harmony's patch of the setter is always reached.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_text = value;
            }
        }
    }
}
