using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The typed commands of the start (shared/design.md): each sets the input for a frame, or
    /// prints what the screen shows, and runs one frame.
    /// </summary>
    public class Commands
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>Runs one command line; false after quit.</summary>
        public bool Execute(string line)
        {
            string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (a.Length == 0 || a[0].StartsWith("#"))
            {
                return true;
            }
            try
            {
                switch (a[0])
                {
                    case "quit":
                        return false;
                    case "key":
                        Input.SetKey(Key(a[1]), true);
                        Engine.Frame();
                        Input.SetKey(Key(a[1]), false);
                        break;
                    case "hold":
                        Input.SetKey(Key(a[1]), true);
                        break;
                    case "release":
                        Input.SetKey(Key(a[1]), false);
                        break;
                    case "mouse":
                        Input.mousePosition = new Vector3(Number(a[1]), Number(a[2]), 0);
                        break;
                    case "down":
                        Input.SetMouseButton(int.Parse(a[1]), true);
                        break;
                    case "up":
                        Input.SetMouseButton(int.Parse(a[1]), false);
                        break;
                    case "click":
                        Input.SetMouseButton(int.Parse(a[1]), true);
                        Engine.Frame();
                        Input.SetMouseButton(int.Parse(a[1]), false);
                        break;
                    case "scroll":
                        Input.SetAxis("Mouse ScrollWheel", Number(a[1]));
                        Engine.Frame();
                        Input.SetAxis("Mouse ScrollWheel", 0);
                        break;
                    case "axis":
                        Input.SetAxis("Horizontal", Number(a[1]));
                        Input.SetAxis("Vertical", Number(a[2]));
                        break;
                    case "frames":
                        for (int i = 1; i < int.Parse(a[1]); i++)
                        {
                            Engine.Frame();
                        }
                        break;
                    case "button":
                        Pointer(a[1], true, (h, e) => (h as IPointerDownHandler)?.OnPointerDown(e), (h, e) => (h as IPointerClickHandler)?.OnPointerClick(e), (h, e) => (h as Button)?.onClick.Invoke());
                        Engine.Frame();
                        EventSystem.pointerOverUI = false;
                        return true;
                    case "hover":
                        Pointer(a[1], true, (h, e) => (h as IPointerEnterHandler)?.OnPointerEnter(e));
                        break;
                    case "leave":
                        Pointer(a[1], false, (h, e) => (h as IPointerExitHandler)?.OnPointerExit(e));
                        break;
                    case "upload":
                        string url = new Uri(Path.GetFullPath(a[2])).AbsoluteUri;
                        foreach (var c in Shown(a[1]).GetComponents())
                        {
                            c.GetType().GetMethod("OnFileUpload")?.Invoke(c, new object[] { url });
                        }
                        break;
                    case "tile":
                        Tile(int.Parse(a[1]), int.Parse(a[2]));
                        break;
                    case "look":
                        Look();
                        break;
                    case "minimap":
                        File.WriteAllBytes(a[1], ((Texture2D)Field(MakeGrid.current, "mapTex")).EncodeToPNG());
                        Console.WriteLine("minimap written to " + Path.GetFullPath(a[1]));
                        break;
                    default:
                        Console.WriteLine("unknown command: " + a[0] + " (key, hold, release, mouse, down, up, click, scroll, axis, frames, button, hover, leave, upload, tile, look, minimap, quit)");
                        return true;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is IOException)
            {
                Console.WriteLine("cannot run '" + line.Trim() + "': " + e.Message);
                return true;
            }
            Engine.Frame();
            return true;
        }

        static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static object Field(object target, string name) => target.GetType().GetField(name, Private).GetValue(target);

        /// <summary>The object with this name or path end ("Frame/Close"), shown ones first.</summary>
        static GameObject Named(string name)
        {
            var found = Engine.Objects.Where(o => PathOf(o) == name || PathOf(o).EndsWith("/" + name)).OrderBy(o => !o.activeInHierarchy).FirstOrDefault();
            return found ?? throw new ArgumentException("no object named " + name);
        }

        static string PathOf(GameObject o) => o.transform.parent == null ? o.name : PathOf(o.transform.parent.gameObject) + "/" + o.name;

        /// <summary>The named object, if it takes pointer events and uploads: active, and no Canvas above it off.</summary>
        static GameObject Shown(string name)
        {
            GameObject target = Named(name);
            bool shown = target.activeInHierarchy;
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                shown &= t.GetComponent<Canvas>()?.enabled != false;
            }
            return shown ? target : throw new ArgumentException(name + " is not shown");
        }

        static void Pointer(string name, bool over, params Action<Component, PointerEventData>[] steps)
        {
            GameObject target = Shown(name);
            EventSystem.pointerOverUI = over;
            var data = new PointerEventData(EventSystem.current);
            foreach (var step in steps)
            {
                foreach (var c in target.GetComponents())
                {
                    // As Unity's event system, a handler's exception is printed and the rest go on.
                    try
                    {
                        step(c, data);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
        }

        static void Tile(int x, int z)
        {
            var cube = ((GameObject[,])Field(MakeGrid.current, "cubeArray"))[x, z];
            var info = cube.GetComponent<CubeInfoHolder>();
            var mg = MakeGrid.current;
            Console.WriteLine($"tile {x} {z}: height {info.GetHeight()}, water {info.GetState()}, corner {info.GetCorner()}, cliffcorner {info.GetCliffCorner()}, "
                + $"waterfall {Field(info, "waterfallstate")}, path {info.GetPathState()} (state {mg.GetPathState(x, z)}, type {mg.GetPathTypeActual(x, z)}, corner {info.GetPathCorner()}), "
                + $"sand {mg.GetSand(x, z)}, fence {mg.GetFenceType(x, z)}, mesh {cube.GetComponent<MeshFilter>().sharedMesh?.name}, "
                + $"materials {string.Join("+", cube.GetComponent<Renderer>().sharedMaterials.Select(m => m?.name))}, position {cube.transform.position}, "
                + $"rotation {cube.transform.rotation.eulerAngles}, active {cube.activeInHierarchy}");
        }

        static void Look()
        {
            var mg = MakeGrid.current;
            Console.WriteLine($"tool {InfoHolder.GetState()}, sub-tool {InfoHolder.GetStateState()}");
            Console.WriteLine("canvases: " + string.Join(", ", Engine.Objects.Select(o => o.GetComponent<Canvas>()).Where(c => c != null).Select(c => c.name + (c.enabled ? " on" : " off"))));
            Console.WriteLine("shown: " + string.Join(", ", Engine.Objects.Where(o => o.transform.parent?.name == "Canvas" && o.activeSelf).Select(t => t.name))
                + (Engine.Find("Bob").activeSelf ? ", Bob" : ""));
            foreach (var text in Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Text>()).Where(t => t != null && t.text != ""))
            {
                Console.WriteLine($"text {text.name}: {text.text}");
            }
            foreach (var image in Engine.Objects.Select(o => o.GetComponent<RawImage>()).Where(i => i != null))
            {
                Console.WriteLine($"image {image.name}: " + (image.texture == null ? "empty" : $"{image.texture.width} x {image.texture.height}") + $", scale {image.transform.localScale.x:0.000}");
            }
            foreach (var placed in Engine.Objects.Where(o => o.transform.parent == null && o.name.EndsWith("(Clone)")))
            {
                Console.WriteLine($"placed {placed.name} at {placed.transform.position}, rotation {placed.transform.rotation.eulerAngles}, scale {placed.transform.localScale}, mesh {placed.GetComponent<MeshFilter>()?.sharedMesh?.name}");
            }
            var cam = Camera.main.transform;
            Console.WriteLine($"camera at {cam.position}, rotation {cam.rotation.eulerAngles}; centre {Engine.Find("CameraCenter").transform.position}");
            Console.WriteLine($"zoom {mg.zoom:0.00}, fog {RenderSettings.fogStartDistance:0.00} to {RenderSettings.fogEndDistance:0.00}");
            var chunks = ((GameObject[,])Field(mg, "cubeHolderArray")).Cast<GameObject>();
            Console.WriteLine($"grid {mg.GetWidth()} x {mg.GetHeight()} tiles, chunks active {chunks.Count(c => c.activeSelf)} of {chunks.Count()}");
            foreach (var mat in Engine.Materials.Where(m => m.values.Count > 0 || m.keywords.Count > 0))
            {
                Console.WriteLine($"material {mat.name}: " + string.Join(", ", mat.values.Select(v => v.Key + "=" + (v.Value is float f ? f.ToString("0.0000", CultureInfo.InvariantCulture) : v.Value)).Concat(mat.keywords)));
            }
        }
    }
}
