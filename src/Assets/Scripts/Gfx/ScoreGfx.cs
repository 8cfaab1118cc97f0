/*
 * Shows an integer as a row of digit sprites centred on a point, and can fade them out together.
 * SetValue builds one sprite object and DepthSorter per digit through gc. The color property
 * pushes a colour to every digit, and Kill returns each digit through gc.DestroySpriteObj.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScoreGfx : Gfx
{
    public const float FADE_STEP = 0.2f;

    public int minDigits;
    public int maxDigits;
    public int tracking = 1;
    public int _value;
    public List<Sprite> sprites;
    public SpriteRenderer[] renderers;
    public DepthSorter[] depthSorters;
    public bool fade;
    public float alpha;
    private Color _color = Color.white;

    public ScoreGfx(Vector3 v, List<Sprite> sprites, int value = 0, int maxDigits = 3, int minDigits = 1, int tracking = 1) : base()
    {
        this.sprites = sprites;
        SetValue(v, value, maxDigits, minDigits, tracking);
        alpha = 1f;
        active = true;
    }

    public void SetValue(Vector3 v, int value = 0, int maxDigits = 3, int minDigits = 1, int tracking = 1)
    {
        string word = "" + value;
        while (word.Length < minDigits) word = "0" + word;
        // The number is zero-padded to minDigits, then cut to the leftmost maxDigits. So 1234 with
        // maxDigits 3 gives 123, and 7 with minDigits 2 gives 07.
        if (word.Length > maxDigits) word = word.Substring(0, maxDigits);

        SpriteRenderer last = null;
        float width = 0;

        renderers = new SpriteRenderer[word.Length];
        depthSorters = new DepthSorter[word.Length];

        for (int i = 0; i < word.Length; i++)
        {
            int j = (int)char.GetNumericValue(word[i]);
            renderers[i] = gc.CreateSpriteObj(sprites[j], new Vector3(), "tile", "scoreGfx" + j, null, true);
            // DepthSorter.last is read straight after CreateSpriteObj and stored beside the
            // renderer that call returned.
            depthSorters[i] = DepthSorter.last;
            width += sprites[j].bounds.size.x;
        }

        width += tracking * (word.Length - 1);
        // Shifting left by half the total width centres the row. Two 5-wide digits with tracking 1
        // give a width of 11, with centres at v.x - 3 and v.x + 3.
        v.x -= (width * 0.5f);

        for (int i = 0; i < word.Length; i++)
        {
            last = renderers[i];

            v.x += last.sprite.bounds.size.x * 0.5f;
            last.gameObject.transform.localPosition = v;

            if (i < word.Length - 1)
                v.x += (last.sprite.bounds.size.x * 0.5f) + tracking;
        }
    }

    public override void Main()
    {
        if (!fade)
            return;

        if (alpha > 0)
        {
            // Once fade is set, alpha drops 0.2 per frame, and active clears on the call after
            // alpha reaches 0.
            alpha -= FADE_STEP;
            Color c = color;
            c.a = alpha;
            color = c;
        }
        else
        {
            active = false;
        }
    }

    public Color color
    {
        get { return _color; }
        set
        {
            foreach (var renderer in renderers)
            {
                renderer.color = value;
            }

            _color = value;
        }
    }

    public override void Kill(bool pool)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            gc.DestroySpriteObj(renderers[i], depthSorters[i], pool);
        }
    }
}
