/*
 * Asks the user to pick one image file and loads it into the given texture. It returns the texture
 * only if the image has one of two accepted sizes. Otherwise it sends a player message and returns
 * null.
 */
using System;
using System.IO;
using UnityEngine;
using SFB;

public static class ImageLoadManager
{
    public static Texture2D OpenTexture(Texture2D tex)
    {
        var extensions = new[] {
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg", "jfif"),
        };

        var paths = StandaloneFileBrowser.OpenFilePanel("Open File", "", extensions, false); //open a single file
        // err records the furthest check passed: 0 missing file, 1 wrong extension, 2 wrong size,
        // 3 accepted, 4 dialog returned no path.
        int err = 0;
        byte[] bytes;
        if (paths.Length > 0)
        {
            if (File.Exists(paths[0]))
            {
                err = 1;
                if (paths[0].EndsWith(".png", StringComparison.OrdinalIgnoreCase) || paths[0].EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) || paths[0].EndsWith(".jfif", StringComparison.OrdinalIgnoreCase) || paths[0].EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                {
                    err = 2;
                    bytes = File.ReadAllBytes(paths[0]);
                    // LoadImage replaces the texture's pixels and size with the file's, so tex is
                    // changed even when the size check then fails.
                    tex.LoadImage(bytes);
                    // Accepts either 1280x720 or 680x383.
                    if (tex.width == 1280 && tex.height == 720 || tex.width == 680 && tex.height == 383)
                    {
                        err = 3;
                    }
                }
            }
        }
        else
        {
            err = 4;
        }
        tex.Apply();

        if(err == 3)
        {
            return tex;
        }
        else
        {
            // err 4 matches no branch, so a cancelled dialog returns null with no message.
            if (err == 0)
            {
                ControlManager.current.SendPlayerMessage("Could not find file at " + paths[0]);
            }
            else if (err == 1)
            {
                ControlManager.current.SendPlayerMessage("File must be a jpg, jpeg, png, or jfif");
            }
            else if (err == 2)
            {
                ControlManager.current.SendPlayerMessage("File must be 1280 x 720. Please make sure you are using a screenshot of your full map.");
            }
            return null;
        }
    }
}
