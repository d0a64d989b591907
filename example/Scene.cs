/*
 * Builds the objects that the scripts look up by name and tag, registers the placeholder assets,
 * copies the sensor math DLL into place, and then adds MainScript. MainScript comes last because
 * AddComponent runs its Awake at once, and by then every other object and asset exists. The Bullet
 * tree is built in the scene and only then taken out of it by AddAsset. Clicks land only on
 * objects that carry a BoxCollider2D.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace GolfPro.Example
{
    // What the Unity scene and its assets give the scripts: the objects they look up, all active,
    // and blank placeholder assets (1x1 white sprites, silent clips).
    public static class Scene
    {
        // The folder that NewMath.cs names; here it is relative to the working directory.
        const string NewMathFolder = "C:\\\\FentaDor\\\\Fentador\\\\Launcher\\\\Output\\\\Sensor_dll";

        public static MainScript Build()
        {
            // The camera stays at the origin, so at the default 1080x1920 screen, world (0, 0) is
            // screen pixel (540, 960).
            new GameObject("Main Camera").AddComponent<Camera>();
            GameObject cursor = Add<Image>("Cursor", null).gameObject;
            new GameObject("AudioPlayer");
            Add<Image>("Loding Progress Image", Add<Image>("UI Disconnect Image", null).transform);
            Add<Text>("TimerUI", null);
            new GameObject("Shot Group Panel");

            Transform game = new GameObject("Game Panel").transform;
            // Every parent here sits at zero, so the 200x100 box of Menu Button is centred on
            // screen pixel (540, 960) and takes clicks with x from 440 to 640 and y from 910 to
            // 1010.
            Transform menu = Add<Image>("Menu Button", Add<Animator>("Menu Buttons", game).transform).transform;
            menu.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(200, 100);
            Transform cp = Add<Image>("CP Button", menu).transform;
            cp.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(200, 100);
            Add<Image>("CP Select Image", cp);
            // Type A, B and C get six images each and D gets five. Only A and C carry a tag that
            // FindGameObjectsWithTag can pick out.
            Targets("A", 6, "TypeA", game);
            Targets("B", 6, "Untagged", game);
            Targets("C", 6, "TypeC", game);
            Targets("D", 5, "Untagged", game);

            Add<Text>("Info Text", new GameObject("Overlay Panel").transform).gameObject.AddComponent<Animator>();
            Add<Text>("System Text", Add<Image>("Back Tiled Image", new GameObject("Boot Panel").transform).transform);
            Add<Text>("Device Number Text", null);
            Add<Text>("Ver Text", null);
            Image exit = Add<Image>("Exit Button", null);
            // A world point of (440, 880) is screen pixel (980, 1840). The 160x120 box therefore
            // takes a "click X Y" with X from 900 to 1060 and Y from 1780 to 1900.
            exit.transform.position = new Vector3(440, 880); // top right corner of the 1080x1920 screen
            exit.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(160, 120);

            Assets();
            InstallNewMath();
            MainScript main = new GameObject("Main").AddComponent<MainScript>();
            // Awake has already run inside AddComponent on the line above, before this field is
            // set. Only Start, on the first frame, sees the cursor. If GetField finds no such
            // field, it returns null and SetValue throws.
            typeof(MainScript).GetField("cursorObj", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(main, cursor);
            return main;
        }

        static T Add<T>(string name, Transform parent) where T : Component
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent);
            return gameObject.AddComponent<T>();
        }

        static void Targets(string type, int count, string tag, Transform game)
        {
            // Gives a parent "Target Type A" with children "Type A 0" up to "Type A 5" for a count
            // of six.
            Transform group = new GameObject("Target Type " + type).transform;
            group.SetParent(game);
            for (int i = 0; i < count; i++)
                Add<Image>(string.Format("Type {0} {1}", type, i), group).gameObject.tag = tag;
        }

        static void Assets()
        {
            GameObject bullet = new GameObject("Bullet");
            bullet.AddComponent<BulletAni>();
            bullet.AddComponent<Image>();
            Add<Image>("Hit Image", bullet.transform);
            Add<Text>("Shot Text", bullet.transform);
            // AddAsset takes Bullet and both children out of the scene, so Find never returns
            // them. Hit Image is child 0 and Shot Text is child 1, the order BulletAni's GetChild
            // reads.
            EngineHost.AddAsset("Prefab/Bullet", bullet);

            foreach (string type in new[] { "A", "B", "C", "D" })
                Sprite(string.Format("Image/Target/Type{0}/TargetIndex", type));
            // 6 numbers, 2 plates and 2 sides make 24 sprites, such as "Image/Target/TypeA/Face
            // Plate/Target-A-Plate-Left-1".
            for (int i = 1; i <= 6; i++)
                foreach (string plate in new[] { "Face Plate", "Plain Plate" })
                    foreach (string side in new[] { "Left", "Right" })
                        Sprite(string.Format("Image/Target/TypeA/{0}/Target-A-Plate-{1}-{2}", plate, side, i));
            Sprite("Image/Target/TypeC/UP");
            for (int i = 1; i <= 4; i++)
                Sprite("Image/Target/TypeC/DOWN_" + i);

            foreach (string clip in new[] { "Etc/Button", "Etc/standby", "Etc/Beep", "Etc/Move", "HitG/HitG2", "MissA/MissA1", "MissB/MissB1" })
                EngineHost.AddAsset("Audio/" + clip, new AudioClip { name = Path.GetFileName(clip) });
        }

        // Placeholder sprite, named by its resource path.
        static void Sprite(string path)
        {
            // "Image/Target/TypeC/UP" gives the sprite name "TypeC/UP".
            EngineHost.AddAsset(path, new Sprite { name = path.Substring("Image/Target/".Length), texture = new Texture2D(1, 1) });
        }

        // As the launcher install does: the sensor math DLL alone, in the folder NewMath.cs reads.
        static void InstallNewMath()
        {
            Directory.CreateDirectory(NewMathFolder);
            // Overwrites any earlier copy. If the DLL is not next to the program, File.Copy throws
            // and Build stops before MainScript is added.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "FentadorNewMath.dll"), Path.Combine(NewMathFolder, "FentadorNewMath.dll"), true);
        }
    }
}
