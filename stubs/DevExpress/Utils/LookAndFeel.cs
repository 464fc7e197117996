// Stand-in for the DevExpress library (DevExpress.LookAndFeel, DevExpress.Skins), written from the
// callers' usage in 004/005. Skins are not drawn: a look-and-feel keeps its settings, and the skin
// list holds the skin names the program's controls have named.
using System;
using System.Collections.Generic;

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

    /// <summary>A control's look-and-feel settings.</summary>
    public class UserLookAndFeel
    {
        private string skinName = string.Empty;
        private LookAndFeelStyle style = LookAndFeelStyle.Skin;
        private bool useDefaultLookAndFeel = true;

        public UserLookAndFeel(object owner) { Owner = owner; }

        public object Owner { get; private set; }
        public event EventHandler StyleChanged;

        public string SkinName
        {
            get { return skinName; }
            set
            {
                skinName = value ?? string.Empty;
                Skins.SkinManager.Default.RegisterSkin(skinName);
                OnStyleChanged();
            }
        }
        public LookAndFeelStyle Style { get { return style; } set { style = value; OnStyleChanged(); } }
        public bool UseDefaultLookAndFeel { get { return useDefaultLookAndFeel; } set { useDefaultLookAndFeel = value; OnStyleChanged(); } }
        public bool UseWindowsXPTheme { get; set; }

        public void SetSkinStyle(string name) { SkinName = name; Style = LookAndFeelStyle.Skin; UseDefaultLookAndFeel = false; }

        private void OnStyleChanged() { if (StyleChanged != null) StyleChanged(this, EventArgs.Empty); }
    }

    /// <summary>A control that has look-and-feel settings.</summary>
    public interface ISupportLookAndFeel
    {
        UserLookAndFeel LookAndFeel { get; }
    }
}

namespace DevExpress.Skins
{
    /// <summary>A registered skin.</summary>
    public class SkinContainer
    {
        public SkinContainer(string skinName) { SkinName = skinName; }
        public string SkinName { get; private set; }
        public override string ToString() { return SkinName; }
    }

    public class SkinContainerCollection : List<SkinContainer>
    {
        public SkinContainer this[string name] { get { return Find(s => s.SkinName == name); } }
    }

    /// <summary>The registry of skins, and whether forms are skinned.</summary>
    public class SkinManager
    {
        private static readonly SkinManager defaultManager = new SkinManager();
        private readonly SkinContainerCollection skins = new SkinContainerCollection();

        public static SkinManager Default { get { return defaultManager; } }
        public static bool AllowFormSkins { get; private set; }
        public static bool AllowMdiFormSkins { get; private set; }

        public SkinContainerCollection Skins { get { return skins; } }

        /// <summary>Adds a skin by name once; empty names are not skins.</summary>
        public void RegisterSkin(string skinName)
        {
            if (string.IsNullOrEmpty(skinName) || skins[skinName] != null) return;
            skins.Add(new SkinContainer(skinName));
        }

        public static void EnableFormSkins() { AllowFormSkins = true; }
        public static void EnableFormSkinsIfNotVista() { if (Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT) AllowFormSkins = true; }
        public static void EnableMdiFormSkins() { AllowMdiFormSkins = true; }
        public static void DisableFormSkins() { AllowFormSkins = false; }
    }
}
