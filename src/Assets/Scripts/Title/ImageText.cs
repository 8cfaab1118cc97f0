/*
 * Draws a message as a set of UI Image children, one per glyph, inside this object's
 * RectTransform. UpdateText lowercases msg and looks up each character in a char-to-sprite
 * dictionary built from fontList.sprites. It splits the text into lines at '\n', '\r' and '|',
 * and, when wordWrap is on, wherever the running width passes the inner width. A second pass then
 * places every image according to alignment. Images from the previous layout are parked under a
 * "pool" child object and popped for reuse, so lines, imagePool and imagePoolAnchor must change
 * together; DestroySprites clears all three and deletes every child. A "~n~" sequence in msg draws
 * spriteInserts[n] in place of a glyph.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes Unity call Awake in the editor as well, so rectTransform is available when UpdateText runs
/// outside play mode.
/// </summary>
[ExecuteInEditMode]
public class ImageText : MonoBehaviour
{
    /// <summary>
    /// One list per laid-out line: a glyph becomes an Image, a space becomes a null entry. The list
    /// is rebuilt on every UpdateText.
    /// </summary>
    [HideInInspector] public List<List<Image>> lines;
    /// <summary>
    /// Per-line width used for CENTER and RIGHT alignment. A line ended by word wrap records
    /// lastWordLength, so the space it broke at is not counted.
    /// </summary>
    [HideInInspector] public List<float> lineWidths;
    /// <summary>
    /// Height of each line: the tallest sprite on it, and never less than lineSpacing.
    /// </summary>
    [HideInInspector] public List<float> lineHeights;
    [HideInInspector] public List<string> textLines;
    /// <summary>
    /// Sum of lineHeights, used to place the block for CENTER and BOTTOM vertical alignment.
    /// </summary>
    [HideInInspector] public float lineHeightsTotal;

    /// <summary>
    /// Extra gap added between two adjacent glyphs, but not before the first glyph after a space or
    /// at the start of a line.
    /// </summary>
    public float tracking;
    public AlignHoriz alignHoriz;
    public AlignVert alignVert;

    [Multiline]
    public string msg = "text";
    public float lineSpacing = 8;
    /// <summary>
    /// Horizontal advance for each space, and for each character with no sprite in the dictionary.
    /// </summary>
    public float whitespaceLength = 4;
    public bool wordWrap;
    /// <summary>
    /// Inset from every edge. It shrinks the wrap width to width - 2*border and shifts LEFT, RIGHT,
    /// TOP and BOTTOM alignment inward.
    /// </summary>
    public float border;
    public Color color = Color.white;
    public bool visible = true;
    /// <summary>
    /// Sprites referenced from msg as "~index~". They are drawn untinted (white) and re-centred by
    /// their bounds after layout.
    /// </summary>
    public Sprite[] spriteInserts;
    public bool editorRefresh;
    public FontList fontList;

    /// <summary>
    /// Fallback size used by the gizmos and by layout until UpdateText reads
    /// rectTransform.sizeDelta.
    /// </summary>
    private float width = 48;
    private float height = 16;

    /// <summary>
    /// Local x position just after the last glyph of the last line; only set once UpdateText has
    /// run, as tracked by endOfLineSet.
    /// </summary>
    Vector3 _endOfLine;
    bool endOfLineSet;

    // pool of image objects that can be reused
    protected Stack<Image> imagePool;
    protected GameObject imagePoolAnchor;

    protected RectTransform rectTransform;

    /// <summary>
    /// Font sprite array the dictionary was built from. It is compared by reference with
    /// fontList.sprites so that a change of font rebuilds the dictionary.
    /// </summary>
    protected Sprite[] sprites;
    public Dictionary<char, Sprite> characters;

    protected static Vector3 defaultScale = new Vector3(1, 1, 1);

    public enum AlignHoriz { LEFT, CENTER, RIGHT };

    public enum AlignVert { TOP, CENTER, BOTTOM };

    /// <summary>
    /// Static, so it is shared by every ImageText. A fresh instance still builds its own
    /// dictionary, because its sprites field starts null and so differs from a non-null
    /// fontList.sprites.
    /// </summary>
    public static bool initialised = false;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Must run after DestroySprites, which deletes all children, so that the new "pool" child
    /// survives.
    /// </summary>
    private void InitPool()
    {
        imagePool = new Stack<Image>();
        imagePoolAnchor = new GameObject("pool");
        imagePoolAnchor.transform.parent = transform;
    }

    /// <summary>
    /// Maps characters by array position: 0-25 are 'a'-'z', 26-35 are '0'-'9' and 36 is '.', so at
    /// least 37 sprites are needed. Only lowercase keys exist because UpdateText lowercases the
    /// message.
    /// </summary>
    private void InitCharacters(Sprite[] _sprites)
    {
        sprites = _sprites;
        characters = new Dictionary<char, Sprite>();
        characters.Add('a', sprites[0]);
        characters.Add('b', sprites[1]);
        characters.Add('c', sprites[2]);
        characters.Add('d', sprites[3]);
        characters.Add('e', sprites[4]);
        characters.Add('f', sprites[5]);
        characters.Add('g', sprites[6]);
        characters.Add('h', sprites[7]);
        characters.Add('i', sprites[8]);
        characters.Add('j', sprites[9]);
        characters.Add('k', sprites[10]);
        characters.Add('l', sprites[11]);
        characters.Add('m', sprites[12]);
        characters.Add('n', sprites[13]);
        characters.Add('o', sprites[14]);
        characters.Add('p', sprites[15]);
        characters.Add('q', sprites[16]);
        characters.Add('r', sprites[17]);
        characters.Add('s', sprites[18]);
        characters.Add('t', sprites[19]);
        characters.Add('u', sprites[20]);
        characters.Add('v', sprites[21]);
        characters.Add('w', sprites[22]);
        characters.Add('x', sprites[23]);
        characters.Add('y', sprites[24]);
        characters.Add('z', sprites[25]);
        characters.Add('0', sprites[26]);
        characters.Add('1', sprites[27]);
        characters.Add('2', sprites[28]);
        characters.Add('3', sprites[29]);
        characters.Add('4', sprites[30]);
        characters.Add('5', sprites[31]);
        characters.Add('6', sprites[32]);
        characters.Add('7', sprites[33]);
        characters.Add('8', sprites[34]);
        characters.Add('9', sprites[35]);
        characters.Add('.', sprites[36]);
        // Any array longer than 37 is read up to index 39, so such an array needs at least 40
        // sprites.
        if (sprites.Length > 37)
        {
            characters['£'] = sprites[37];
            characters['$'] = sprites[38];
            characters['€'] = sprites[39];
        }
        initialised = true;
    }

    /// <summary>
    /// Draws the outer box, plus the inner border box when border is above zero, using the width
    /// and height from the last layout.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(transform.position, new Vector3(width, height, 0));

        if (border > 0)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(transform.position, new Vector3(width - border * 2, height - border * 2, 0));
        }
    }

    public void SetText(string str)
    {
        msg = str;
        UpdateText();
    }

    // setter so we can update sprites when text changed
    public string text
    {
        get
        {
            return msg;
        }
        set
        {
            msg = value;
            UpdateText();
        }
    }

    /// <summary>
    /// When hiding with no pool yet, every child is destroyed. Otherwise only the images currently
    /// in lines are toggled; pooled images stay disabled.
    /// </summary>
    public void SetVisible(bool value)
    {
        visible = value;
        if (!value && imagePool == null)
        {
            DestroySprites();
        }
        else if (lines != null)
        {
            foreach (List<Image> line in lines)
            {
                foreach (Image p in line)
                {
                    if (p != null)
                    {
                        p.enabled = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Children are copied into a list first, because destroying them while enumerating the
    /// transform would change that enumeration. DestroyImmediate is used, which also works in edit
    /// mode.
    /// </summary>
    public void DestroySprites()
    {
        lines = null;
        imagePool = null;
        imagePoolAnchor = null;
        List<GameObject> list = new List<GameObject>();
        foreach (Transform child in transform)
        {
            list.Add(child.gameObject);
        }
        list.ForEach(child => DestroyImmediate(child));
    }

    // lay out and update our character sprites from the msg text
    public void UpdateText()
    {
        // Without a font nothing is rebuilt, and any images already laid out are left as they are.
        if (fontList == null)
        {
            return;
        }
        if (!initialised || sprites != fontList.sprites)
        {
            InitCharacters(fontList.sprites);
        }

        // Runs on the first layout or after DestroySprites. Every existing child is removed before
        // a fresh pool is made, so images that no pool tracks are not left behind.
        if (imagePool == null)
        {
            DestroySprites();
            InitPool();
        }

        // put existing images back into the pool so they can be reused
        if (lines != null)
        {
            // Null entries are spaces and own no image. Each real image is hidden and moved under
            // the anchor so that the loop below can pop it again.
            foreach (List<Image> line in lines)
            {
                foreach (Image p in line)
                {
                    if (p != null)
                    {
                        p.enabled = false;
                        p.transform.SetParent(imagePoolAnchor.transform);
                        imagePool.Push(p);
                    }
                }
            }
        }

        // Gather the metrics we need.
        if (rectTransform != null)
        {
            width = rectTransform.sizeDelta.x;
            height = rectTransform.sizeDelta.y;
        }
        lines = new List<List<Image>>();
        lineWidths = new List<float>();
        lineHeights = new List<float>();
        textLines = new List<string>();
        lineHeightsTotal = 0;

        var newline = new List<Image>();
        var newlineChars = new List<Image>();
        var insertedImages = new List<Image>();
        var newlineString = string.Empty;

        // Index in newline just after the last space; 0 means the current line has no space yet.
        int lastWhitespace = 0;
        float runningWidth = 0;
        float characterHeight = lineSpacing;
        // Width of the word typed since the last space. It becomes the new line's width when that
        // word is carried to the next line.
        float widthBeforeWordWrap = 0;
        // Width of the current line up to the end of the last glyph before a space; this is
        // recorded as the line width when wrapping at that space.
        float lastWordLength = 0;
        var lastwordstring = string.Empty;

        // iterate over the message, looking for characters and newlines
        // we'll need to word wrap long lines
        var current = ' ';
        Sprite spriteInsert = null;
        // Lowercasing lets uppercase letters match the dictionary, so they are drawn with the
        // lowercase sprites.
        string msgLower = msg.ToLower();
        for (int i = 0; i < msgLower.Length; i++)
        {
            current = msgLower[i];

            // looks for in text sprite inserts
            if (current == '~' && i < msgLower.Length - 1 && spriteInserts != null)
            {
                // Reads digits after '~' until a closing '~' or any non-digit character. An empty
                // index, or one not below spriteInserts.Length, drops the '~' and moves on.
                string spriteIndex = string.Empty;
                int j = i + 1;
                for (; j < msgLower.Length; j++)
                {
                    current = msgLower[j];
                    if (current == '~')
                    {
                        j++;
                        break;
                    }
                    if (current < '0' || current > '9')
                    {
                        break;
                    }
                    spriteIndex += current;
                }

                // Example: for "a~12~b" with i at 1, the digits sit at 2 and 3 and the closing '~'
                // at 4 makes j 5, so i becomes 4 and the next pass reads 'b'. If a non-digit ends
                // the index instead, j stops on that character and it is read again on the next
                // pass.
                i = j - 1;
                if (spriteIndex != string.Empty)
                {
                    int number = int.Parse(spriteIndex);
                    if (number < spriteInserts.Length)
                    {
                        spriteInsert = spriteInserts[number];
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }
            }
            // look for newlines
            else if (current == '\n' || current == '\r' || current == '|')
            {
                // Each of '\n', '\r' and '|' closes the current line on its own, so "\r\n"
                // produces two line ends, and '|' can never be drawn.
                lines.Add(newline);
                textLines.Add(newlineString);
                lineWidths.Add(runningWidth);
                lineHeights.Add(characterHeight);
                lineHeightsTotal += characterHeight;
                runningWidth = 0;
                widthBeforeWordWrap = 0;
                lastWhitespace = 0;
                lastWordLength = 0;
                characterHeight = lineSpacing;
                newline = new List<Image>();
                newlineString = string.Empty;
                continue;
            }
            // look for whitespace in order to find a point to do the word wrap.
            if (characters.ContainsKey(current) || spriteInsert != null)
            {
                Sprite sprite;
                if (spriteInsert == null)
                {
                    sprite = characters[current];
                }
                else
                {
                    sprite = spriteInsert;
                }

                // create or reuse a sprite image
                Image image;
                GameObject gObject;
                if (imagePool.Count > 0)
                {
                    image = imagePool.Pop();
                    gObject = image.gameObject;
                    image.enabled = visible;
                    gObject.name = "char-" + current + i;
                }
                else
                {
                    gObject = new GameObject("char-" + current + i);
                    image = gObject.AddComponent<Image>();
                    image.enabled = visible;
                }
                // Moves a pooled image back from the anchor to this transform, with scale reset to
                // 1.
                gObject.transform.SetParent(transform);
                gObject.transform.localScale = defaultScale;
                image.sprite = sprite;
                // A plain glyph's sprite never equals a null spriteInsert, so only inserts land
                // here; they are queued for the bounds-centring step at the end.
                if (sprite == spriteInsert)
                {
                    image.color = Color.white;
                    insertedImages.Add(image);
                }
                else
                {
                    image.color = color;
                }

                if (sprite.rect.height > characterHeight)
                {
                    characterHeight = sprite.rect.height;
                }

                // Cleared so that an insert applies to exactly one image.
                spriteInsert = null;
                // The Unity object test is false for a null space entry, so tracking is only added
                // between two glyphs, matching the check in the positioning pass.
                if (newline.Count > 0 && newline[newline.Count - 1])
                {
                    runningWidth += tracking;
                    widthBeforeWordWrap += tracking;
                }

                // add width of new character to running width
                float charWidth = sprite.rect.width;
                widthBeforeWordWrap += charWidth;
                runningWidth += charWidth;

                newline.Add(image);
                newlineString += current;
            }
            // else a space       
            else
            {
                // space at the end can have tracking for punctuation
                if (newline.Count > 0 && newline[newline.Count - 1])
                {
                    // Only set when a glyph precedes the space, so in a run of spaces the width at
                    // the first space is kept.
                    lastWordLength = runningWidth;
                }
                // space at the end should be ok to just have the size, although you could have tracking too if you
                // wanted
                runningWidth += whitespaceLength;
                // A null placeholder keeps newline and newlineString the same length. The
                // Substring call during wrapping depends on this.
                newline.Add(null);
                newlineString += " ";

                // keep track of the last whitespace character for word wrapping 
                lastWhitespace = newline.Count;

                // clear the widths with whitespace at the end
                widthBeforeWordWrap = 0;
            }

            // perform word wrap
            if (runningWidth > width - border * 2 && wordWrap)
            {
                // special case, deal with very last character before word wrap being spaces
                // in which case, just do a returning word wrap of the last character (which has a space attached to it)
                if (lastWhitespace == 0 && newline[newline.Count - 1] != null)
                {
                    // The line has no space, so only the newest glyph moves to a new line.
                    // Example: width 48, border 0, 10-wide glyphs, tracking 1: four glyphs give
                    // 43, the fifth makes 54, so the old line keeps 43 and the new line starts at
                    // 10.
                    Image last = newline[newline.Count - 1];
                    float charWidth = last.sprite.rect.width;
                    runningWidth -= tracking + charWidth;
                    newline.Remove(last);
                    // Character of the moved glyph, which starts the new line's text.
                    char bye = newlineString[newlineString.Length - 1];
                    newlineString = newlineString.Substring(0, newlineString.Length - 1);
                    lines.Add(newline);
                    textLines.Add(newlineString);
                    lineWidths.Add(runningWidth);
                    lineHeights.Add(characterHeight);
                    lineHeightsTotal += characterHeight;
                    runningWidth = charWidth;
                    characterHeight = lineSpacing;
                    lastWordLength = 0;
                    lastWhitespace = 0;
                    widthBeforeWordWrap = charWidth;
                    newline = new List<Image> { last };
                    newlineString = string.Empty + bye;
                }
                else
                {
                    // Splice moves every entry after the last space into a new list. Example: "ab
                    // cd" with 10-wide glyphs, 4-wide spaces, no tracking and width 35: 'd' pushes
                    // the width to 44, so [c,d] moves down, "ab " is stored with width 20, and the
                    // new line is 20 wide.
                    newlineChars = newline.Splice(lastWhitespace, newline.Count - lastWhitespace);
                    lastwordstring = newlineString.Substring(lastWhitespace, newlineString.Length - lastWhitespace);

                    lines.Add(newline);
                    textLines.Add(newlineString);
                    lineWidths.Add(lastWordLength);
                    lineHeights.Add(characterHeight);
                    lineHeightsTotal += characterHeight;

                    lastWordLength = 0;
                    lastWhitespace = 0;
                    newline = newlineChars;
                    newlineString = lastwordstring;
                    runningWidth = widthBeforeWordWrap;
                }
            }
        }

        // finishing the last new line
        lines.Add(newline);
        // A final line is always added, so lines is never empty; an empty msg gives one empty line
        // of height lineSpacing.
        textLines.Add(newlineString);
        lineWidths.Add(runningWidth);
        lineHeights.Add(characterHeight);
        lineHeightsTotal += characterHeight;

        var offset = new Vector3(0, 0, -0.01f);

        float offsetX = 0;
        float offsetY = 0;
        float lineRunningWidth = 0;
        float runningHeight = 0;

        // calculate scroll position of the text
        if (alignVert == AlignVert.TOP)
        {
            // runningHeight starts at the top of the text block. Example for BOTTOM: height 16,
            // border 0, a single line of height 8 gives 0, so the line centre sits at -4 and its
            // bottom at -8, the lower edge.
            runningHeight = Mathf.Round(height * 0.5f - border);
        }
        else if (alignVert == AlignVert.CENTER)
        {
            runningHeight = Mathf.Round(lineHeightsTotal * 0.5f);
        }
        else if (alignVert == AlignVert.BOTTOM)
        {
            runningHeight = Mathf.Round(-height * 0.5f + (lineHeightsTotal + border));
        }

        // iterate over the characters, offsetting them horizontally
        for (int i = 0; i < lines.Count; i++)
        {
            lineRunningWidth = 0;
            lastWhitespace = 0;
            // For an empty line only LEFT recomputes offsetX; with the other alignments it keeps
            // the previous line's value, which only affects endOfLine.
            if (lines[i].Count > 0)
            {
                if (alignHoriz == AlignHoriz.LEFT)
                {
                    offsetX = Mathf.Round(-width * 0.5f + border);
                }
                else if (alignHoriz == AlignHoriz.CENTER)
                {
                    // Centres the line on the local origin: the line spans -w/2 to +w/2.
                    offsetX = Mathf.Round(-lineWidths[i] * 0.5f);
                }
                else if (alignHoriz == AlignHoriz.RIGHT)
                {
                    offsetX = Mathf.Round(width * 0.5f - (lineWidths[i] + border));
                }
            }
            else if (alignHoriz == AlignHoriz.LEFT)
            {
                offsetX = Mathf.Round(-width * 0.5f + border);
            }
            // Moves down half this line's height to its centre. The other half is added after the
            // line, except on the last one, so runningHeight ends at the last line's centre.
            runningHeight -= lineHeights[i] * .5f;
            for (int j = 0; j < lines[i].Count; j++)
            {
                var image = lines[i][j];
                if (image != null)
                {
                    // Here lastWhitespace is reused as the index just after the last space, so the
                    // first glyph of a line or of a word gets no tracking, the same as in the
                    // first pass.
                    if (j > lastWhitespace)
                    {
                        lineRunningWidth += tracking;
                    }
                    // increase the running width by half the character width so we can
                    // position it at the centre of the sprite:
                    lineRunningWidth += image.sprite.rect.width * 0.5f;

                    // add offset values
                    offset.x = offsetX + lineRunningWidth;
                    offset.y = offsetY + runningHeight;

                    // Sizes each image to its sprite's pixel rect, so glyphs keep their native
                    // size.
                    image.rectTransform.sizeDelta = new Vector2(image.sprite.rect.width, image.sprite.rect.height);

                    image.gameObject.transform.localPosition = offset;

                    // increase the running width by the other half
                    lineRunningWidth += image.sprite.rect.width * 0.5f;
                }
                else // special case for whitespace, we need to offset the next
                {
                    // character but there's no image
                    lineRunningWidth += whitespaceLength;
                    lastWhitespace = j + 1;
                }
            }

            if (i < lines.Count - 1)
            {
                runningHeight -= lineHeights[i] * .5f;
            }
        }
        // Uses the offsetX and running width left over from the last line, with y always 0.
        _endOfLine = new Vector3(offsetX + lineRunningWidth, 0);
        endOfLineSet = true;

        if (insertedImages.Count > 0)
        {
            foreach (Image p in insertedImages)
            {
                // Subtracts the centre of the sprite's bounds, so an insert whose pivot is
                // off-centre is shifted back by that amount; a centred pivot gives zero and the
                // image does not move.
                Vector3 off = new Vector3(p.sprite.bounds.min.x + (p.sprite.bounds.size.x) * 0.5f, p.sprite.bounds.min.y + p.sprite.bounds.size.y * 0.5f);
                p.gameObject.transform.localPosition -= off;
            }
        }
    }

    /// <summary>
    /// Before any layout has run, this falls back to the rect's left or right edge, or 0 for
    /// CENTER, which needs rectTransform to be set. Every read also writes a log line.
    /// </summary>
    public Vector3 endOfLine
    {
        get
        {
            if (!endOfLineSet)
            {
                float x = 0;
                if (alignHoriz == AlignHoriz.LEFT)
                {
                    x = Mathf.Round(-rectTransform.sizeDelta.x * 0.5f);
                }
                else if (alignHoriz == AlignHoriz.RIGHT)
                {
                    x = Mathf.Round(rectTransform.sizeDelta.x * 0.5f);
                }
                _endOfLine = new Vector3(x, 0);
            }
            Debug.Log("end of Line " + _endOfLine);
            return _endOfLine;
        }
    }
}

public static class SpliceExtension
{
    /// <summary>
    /// Removes Size items starting at Start and returns them in order; RemoveRange throws if that
    /// range runs past the end of the list.
    /// </summary>
    public static List<T> Splice<T>(this List<T> Source, int Start, int Size)
    {
        List<T> split = Source.Skip(Start).Take(Size).ToList();
        Source.RemoveRange(Start, Size);
        return split;
    }
}
