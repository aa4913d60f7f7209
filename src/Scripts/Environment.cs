/*
 * Builds and animates a level's scenery from the "Environments" section of Utilities.HELP. All and
 * Single turn each entry into a JSONItem for listing. Save ends the level running for the previous
 * environment and slot, then creates above, cloud, terrain and building objects from the entry's
 * Composite data. It keeps layer arrays, repeat count, wind, rotation, parallax and two color
 * gradients in static fields, and sets the margins, theme and equipped store good. Update reads
 * that shared state every frame, so it does nothing until Save has set ID; it drifts clouds,
 * offsets layers against the main camera and tints sky, shell and gap sprites by this object's
 * height.
 */
using UnityEngine;
using Soomla.Levelup;
using Soomla.Store;
using SimpleJSON;
using System.Collections.Generic;
using System;

public class Environment:MonoBehaviour {
    public const string DEFAULT = "highlands";

    /// <summary>
    /// Tiles per row, from Composite "Repeat"; Update also uses it as the distance limit for cloud
    /// drift.
    /// </summary>
    private static int repeat;

    private static GameObject[] clouds;
    private static float clouds_wind;
    private static float clouds_rotate;

    private static GameObject[] terrains;
    private static float terrains_parallax;

    private static Color[] gradient_sky;
    private static Color[] gradient_shell;

    public static string ID;
    public static float MARGIN_MACHINE;
    public static float MARGIN_CAMERA;
    public static int ITERATIONS;
    public static AudioClip THEME;
    /// <summary>
    /// Height of one color band: every step units of this object's y moves one color further along
    /// the sky gradient (upward) or the shell gradient (downward).
    /// </summary>
    public float step;

    public static List<JSONItem> All() {
        List<JSONItem> environments = new List<JSONItem>();

        foreach(string id in Utilities.HELP["Environments"].Keys) {
            JSONItem environment = Environment.Single(id);
            // Single does not fill id, so it is taken from the dictionary key here.
            environment.id = id;

            environments.Add(environment);
        }

        return environments;
    }

    public static JSONItem Single(string id) {
        return new JSONItem() {
            name = Utilities.HELP["Environments"][id]["Name"].Value,
                    description = Utilities.HELP["Environments"][id]["Description"].Value,
                    market = Utilities.HELP["Environments"][id]["Market"].AsBool,
                    currency = Utilities.HELP["Environments"][id]["Currency"].Value,
                    price = Utilities.HELP["Environments"][id]["Price"].AsDouble
        };
    }

    public static void Save(string id) {
        // ID still holds the previous environment at this point, because it is only overwritten
        // near the end of Save; the level ended is the one keyed ID + "_" + Slot.ID inside that
        // environment's world.
        if (!String.IsNullOrEmpty(Environment.ID) && !String.IsNullOrEmpty(Slot.ID)) {
            Level level = (Level) Utilities.UNIVERSE.InnerWorldsMap[Environment.ID].InnerWorldsMap[Environment.ID + "_" + Slot.ID];
            level.End(false);
        }
        
        Transform players_terrains = GameObject.Find("Player/Terrains").transform;
        JSONNode composite = Utilities.HELP["Environments"][id]["Composite"];
        repeat = composite["Repeat"].AsInt;
        terrains_parallax = composite["Parallax"].AsFloat;
        clouds_wind = composite["Wind"].AsFloat;
        clouds_rotate = composite["Rotate"].AsFloat;

        // The Composite sprites are indexed in layer order: 0 for the Above row, 1 to the cloud
        // count for the cloud layers, and the terrain layers after that.
        Sprite[] parts = Resources.LoadAll<Sprite>("Graphics/Environments/" + id + "/Composite");
        Sprite[] buildings = Resources.LoadAll<Sprite>("Graphics/Environments/" + id + "/Buildings");

        GameObject above = new GameObject("Above");
        above.transform.parent = Utilities.ENVIRONMENT;
        above.transform.localPosition = new Vector3(0, composite["Above"].AsFloat, -20);

        for (int i = 0; i < repeat; i++) {
            GameObject tile = new GameObject("Tile");
            tile.transform.parent = above.transform;
            // Integer division centres the row on x = 0: with Repeat 3, (3 - 1) / 2 = 1, so tiles
            // sit at -2000, 0 and 2000; with Repeat 4, the offset is still 1 and the row runs from
            // -2000 to 4000.
            tile.transform.localPosition = new Vector3((i - (composite["Repeat"].AsInt - 1) / 2) * 2000, 0, 0);

            SpriteRenderer sprite = tile.AddComponent<SpriteRenderer>();
            sprite.sprite = parts[0];
        }

        clouds = new GameObject[composite["Clouds"].Count];

        for (int i = 0; i < clouds.Length; i++) {
            clouds[i] = new GameObject ("Cloud-" + i);
            clouds[i].transform.parent = Utilities.ENVIRONMENT;
            // With two cloud layers, layer 0 sits at z = -35 and layer 1 at z = -25.
            clouds[i].transform.localPosition = new Vector3(0, 0, (i - clouds.Length) * 10 - 15);

            for (int j = 0; j < repeat*2; j++) {
                GameObject tile = new GameObject("Tile");
                tile.transform.parent = clouds[i].transform;
                // Cloud rows are twice as long and odd layers are mirrored: with Repeat 3, even
                // layers get x = (j - 1) * 2000, which is -2000 to 8000, and odd layers get 2000
                // to -8000.
                tile.transform.localPosition = new Vector3((i%2 > 0 ? -1 : 1) * (j - composite["Repeat"].AsInt + 2) * 2000, composite["Clouds"][i].AsFloat, 0);

                SpriteRenderer sprite = tile.AddComponent<SpriteRenderer>();
                sprite.sprite = parts[i + 1];
            }
        }

        terrains = new GameObject[composite["Terrains"].Count];

        for (int i = 0; i < terrains.Length; i++) {
            terrains[i] = new GameObject ("Terrain-" + i);
            terrains[i].transform.parent = players_terrains;
            terrains[i].transform.localPosition = new Vector3(0, 0, i * 10);

            for (int j = 0; j < repeat; j++) {
                GameObject tile = new GameObject("Tile");
                tile.transform.parent = terrains[i].transform;
                tile.transform.localPosition = new Vector3((j - (composite["Repeat"].AsInt - 1) / 2) * 2000, composite["Terrains"][i].AsFloat, 0);

                SpriteRenderer sprite = tile.AddComponent<SpriteRenderer>();
                // Skips sprite 0 and all the cloud sprites to reach this terrain's sprite.
                sprite.sprite = parts[i + clouds.Length + 1];
            }
        }

        GameObject city = new GameObject("City");
        city.transform.parent = Utilities.ENVIRONMENT;
        city.transform.localPosition = new Vector3(0, 0, -10);

        foreach(string key in composite["Buildings"].Keys) {
            GameObject building = new GameObject(key);
            building.transform.parent = city.transform;
            // Each building gets a trigger collider sized from its "Size" pair, on layer 8.
            building.layer = 8;
            building.transform.localPosition = new Vector3(composite["Buildings"][key]["Position"][0].AsFloat, composite["Buildings"][key]["Position"][1].AsFloat, 0);

            SpriteRenderer sprite = building.AddComponent<SpriteRenderer>();
            sprite.sprite = buildings[composite["Buildings"][key]["Sprite"].AsInt];

            BoxCollider2D collider = building.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            collider.size = new Vector2(composite["Buildings"][key]["Size"][0].AsFloat, composite["Buildings"][key]["Size"][1].AsFloat);
        }

        gradient_sky = Colors(id, 0);
        gradient_shell = Colors(id, 1);

        // Set only after the scene is built, so the check at the top of Save and the guard in
        // Update see the new environment only once everything exists.
        Environment.ID = id;

        // With Repeat 3, MARGIN_MACHINE = 2 * 1000 - 30 = 1970, MARGIN_CAMERA = 2000 - WIDTH / 2,
        // and ITERATIONS = 50.
        Environment.MARGIN_MACHINE = (composite["Repeat"].AsInt - 1) * 1000 - 30;
        Environment.MARGIN_CAMERA = (composite["Repeat"].AsInt - 1) * 1000 - Utilities.WIDTH / 2f;
        Environment.ITERATIONS = (composite["Repeat"].AsInt - 1) * 25;
        Environment.THEME = Resources.Load("Audios/Environments/" + id) as AudioClip;

        StoreInventory.EquipVirtualGood(id);
    }

    private static Color[] Colors(string id, int section) {
        JSONArray pieces = Utilities.HELP["Environments"][id]["Colors"][section].AsArray;
        Color[] colors = new Color[pieces.Count];

        for (int i = 0; i < colors.Length; i++) {
            string rgb = pieces[i].Value;

            // Each entry is read as "RRGGBB" hex pairs scaled to 0-1: for example, "FF8000" gives
            // r = 1, g = 128 / 255 ≈ 0.502 and b = 0. A string shorter than six characters or one
            // holding non-hex digits makes Substring or Convert throw.
            float r = Convert.ToInt32(rgb.Substring(0, 2), 16) / 255f;
            float g = Convert.ToInt32(rgb.Substring(2, 2), 16) / 255f;
            float b = Convert.ToInt32(rgb.Substring(4, 2), 16) / 255f;

            colors[i] = new Color(r, g, b);
        }

        return colors;
    }

    void Update() {
        // The static layer and gradient arrays are null until Save has run.
        if (String.IsNullOrEmpty(Environment.ID)) {
            return;
        }

        for (int i = 0; i < clouds.Length; i++) {
            int dx = i % 2 > 0 ? 1 : -1;

            Vector3 position = clouds[i].transform.position;
            position.x += dx * Environment.clouds_wind * Time.deltaTime;

            // The limit is tested on the position from before this frame's move, and a cloud layer
            // that passes it jumps back to x = 0.
            if (Mathf.Abs(clouds[i].transform.position.x) > Environment.repeat * 2000)
                position.x = 0;

            if (Environment.clouds_rotate > 0)
                clouds[i].transform.Rotate(0, 0, dx * Environment.clouds_rotate * Time.deltaTime);

            // Cloud layers follow the camera's height at twice the terrain rate, scaled by their
            // index.
            position.y = Camera.main.transform.position.y * i * Environment.terrains_parallax * 2;
            clouds[i].transform.position = position;
        }

        for (int i = 0; i < terrains.Length; i++) {
            Vector3 position = terrains[i].transform.position;
            // With three terrains and parallax 0.1, layer 0 moves at 0.7 of the camera's x and
            // layer 2 at 0.9, so higher-indexed layers follow the camera more closely and scroll
            // slower on screen.
            position.x = Camera.main.transform.position.x * (1f + (i - Environment.terrains.Length) * Environment.terrains_parallax);
            position.y = Camera.main.transform.position.y * i * Environment.terrains_parallax;
            terrains[i].transform.position = position;
        }

        Color color = Environment.gradient_sky[0];

        // With step 100 and three sky colors, y = 150 gives l = 1 and blends colors 1 and 2 half
        // and half; y of 200 or more gives the last color; y of 0 or less keeps the first.
        if (transform.position.y > 0) {
            color = Environment.gradient_sky[Environment.gradient_sky.Length - 1];

            if (transform.position.y < step * (Environment.gradient_sky.Length - 1)) {
                int l = (int) Mathf.Floor (transform.position.y / step);
                int r = l + 1;
                
                color = Color.Lerp(Environment.gradient_sky[l], Environment.gradient_sky[r], transform.position.y/step - l);
            }
        }
        
        Utilities.SKY.renderer.material.color = color;
        
        color = Environment.gradient_shell[0];
        
        // This mirrors the sky case for negative y: with step 100, y = -50 gives l = 0 and a 0.5
        // blend of the first two shell colors.
        if (transform.position.y < 0) {
            color = Environment.gradient_shell[Environment.gradient_shell.Length - 1];
            
            if (transform.position.y > step * (1 - Environment.gradient_shell.Length)) {
                int l = (int) Mathf.Floor(-transform.position.y / step);
                int r = l + 1;
                
                color = Color.Lerp(Environment.gradient_shell[l], Environment.gradient_shell[r], -transform.position.y/step - l);
            }
        }

        Utilities.SHELL.renderer.material.color = color;

        // Only active children of GAP are tinted with the shell color.
        foreach(Transform t in Utilities.GAP) {
            if(t.gameObject.activeSelf) {
                t.GetComponent<SpriteRenderer>().color = color;
            }
        }
    }
}
