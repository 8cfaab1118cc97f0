/*
 * Draws bitmap-font text as one SpriteRenderer child per glyph, laid out inside a rect with
 * optional word wrap, alignment and inline sprites. UpdateText lowercases the text, maps each char
 * to a sprite from a shared table loaded once, and builds lines as lists of renderers in which
 * null marks a space; a second pass then places each glyph centered in its slot. Renderers from
 * the previous layout are disabled and pushed onto a pool for reuse instead of being destroyed.
 * Because it runs in edit mode, children are removed with DestroyImmediate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[ExecuteInEditMode]
public class SpriteText:MonoBehaviour
{
	public enum AlignHoriz {LEFT, CENTER, RIGHT};
	public enum AlignVert {TOP, CENTER, BOTTOM};

	[Multiline] public string 				text					= "text";
	public float lineSpacing													= 8;
	public float tracking															= 0;
	public float whitespaceLength											= 4;
	public AlignHoriz alignHoriz										= AlignHoriz.LEFT;
	public AlignVert alignVert											= AlignVert.CENTER;
	public bool wordWrap														= false;
	public float width 																= 48;
	public float height																= 16;
	public float border																= 0;

	public Sprite[] spriteInserts;

	public Color color																= Color.white;
	public bool visible																= true;
	public string sortingLayerName										= "Default";
	public bool editorRefresh													= false;

	/// <summary>
	/// Per-line renderers with null for each space; lineWidths, lineHeights and textLines hold the
	/// matching entry for each line.
	/// </summary>
	[HideInInspector] public List<List<SpriteRenderer>> lines;
	[HideInInspector] public List<float> lineWidths;
	[HideInInspector] public List<float> lineHeights;
	[HideInInspector] public List<string> textLines;
	[HideInInspector] public float lineHeightsTotal						= 0;
	
	protected static Vector3 defaultScale									= new Vector3(1,1,1);
	public static bool initialised												= false;

	protected Stack<SpriteRenderer> spritePool						= null;
	protected GameObject spritePoolAnchor									= null;

	public Rect rect;
	
	/// <summary>
	/// Shared by every instance and filled only once, when the static initialised flag is first
	/// false.
	/// </summary>
	public static Dictionary<char, Sprite> characters;
	public static Sprite[] sprites;

	private void Awake() {
	}

	private void InitPool()
	{
		spritePool = new Stack<SpriteRenderer>();
		spritePoolAnchor = new GameObject("pool");
		spritePoolAnchor.transform.parent = transform;
	}

	private void InitCharacters()
	{
		// Chars missing from this map, including space and any unmapped symbol, are laid out as
		// whitespace.
		sprites = Resources.LoadAll<Sprite>("Textures/font-small-chunk-8x8");
		characters = new Dictionary<char, Sprite>{ 
			{ 'a', sprites[0] }, 
			{ 'b', sprites[1] }, 
			{ 'c', sprites[2] }, 
			{ 'd', sprites[3] }, 
			{ 'e', sprites[4] }, 
			{ 'f', sprites[5] }, 
			{ 'g', sprites[6] }, 
			{ 'h', sprites[7] }, 
			{ 'i', sprites[8] }, 
			{ 'j', sprites[9] }, 
			{ 'k', sprites[10] }, 
			{ 'l', sprites[11] }, 
			{ 'm', sprites[12] }, 
			{ 'n', sprites[13] }, 
			{ 'o', sprites[14] }, 
			{ 'p', sprites[15] }, 
			{ 'q', sprites[16] }, 
			{ 'r', sprites[17] }, 
			{ 's', sprites[18] }, 
			{ 't', sprites[19] }, 
			{ 'u', sprites[20] }, 
			{ 'v', sprites[21] }, 
			{ 'w', sprites[22] }, 
			{ 'x', sprites[23] }, 
			{ 'y', sprites[24] }, 
			{ 'z', sprites[25] }, 
			
			{ '0', sprites[28] }, 
			{ '1', sprites[29] }, 
			{ '2', sprites[30] }, 
			{ '3', sprites[31] }, 
			{ '4', sprites[32] }, 
			{ '5', sprites[33] }, 
			{ '6', sprites[34] }, 
			{ '7', sprites[35] }, 
			{ '8', sprites[36] }, 
			{ '9', sprites[37] }, 
			
			{ '%', sprites[38] }, 
			{ '?', sprites[39] }, 
			{ '!', sprites[40] }, 
			{ '.', sprites[41] }, 
			{ ',', sprites[42] }, 
			{ '@', sprites[43] }, 
			{ '\'', sprites[44] }, 
			{ '\"', sprites[45] }, 
			{ '\\', sprites[46] }, 
			{ '-', sprites[47] },
			{ '+', sprites[48] },
			{ '(', sprites[49] },
			{ ')', sprites[50] },
			{ '=', sprites[51] },
			{ '/', sprites[52] }
		};

		initialised = true;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(transform.position, new Vector3(width, height, 0));

		if(border > 0)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireCube(transform.position, new Vector3(width-border*2, height-border*2, 0));
		}
	}

	//--------------------------
	// Public stuff
	//--------------------------
	public void SetText(string str)
	{
		text = str;
		UpdateText();
	}

	public void SetVisible(bool value)
	{
		visible = value;

		// With no pool there is nothing to reuse, so hiding tears the glyph objects down instead
		// of disabling them.
		if(!value && spritePool == null)
		{
			DestroySprites();
			return;
		}
	
		if(lines != null)
		foreach (List<SpriteRenderer> line in lines)
		{
			foreach (SpriteRenderer character in line)
			{
				if(character != null) character.enabled = value;
			}
		}
	}

	public void DestroySprites()
	{
		lines = null;

		spritePool = null;
		spritePoolAnchor = null;

		List<GameObject> children = new List<GameObject>();
		// Children are collected first, because destroying them while enumerating the transform
		// would change the collection mid-loop.
		foreach (Transform child in transform)
		{
			children.Add(child.gameObject);
		}

		children.ForEach(child => DestroyImmediate(child));
	}

	public void UpdateText()
	{
		if(!initialised) InitCharacters();

		if(spritePool == null)
		{
			// Clears any glyph children left without a pool, so the new layout does not duplicate
			// them.
			DestroySprites();
			InitPool();
		}

		// collect back sprites and add them to the sprite pool
		if(lines != null)
		foreach (List<SpriteRenderer> line in lines)
		{
			foreach (SpriteRenderer character in line)
			{
				if(character != null) 
				{
					character.enabled = false;
					character.transform.parent = spritePoolAnchor.transform; 
					spritePool.Push(character);
				}
			}
		}


		// rect drives the layout size; width and height are overwritten here and then used by the
		// gizmos.
		width = rect.width;
		height = rect.height;

		lines = new List<List<SpriteRenderer>>();
		lineWidths = new List<float>();
		lineHeights = new List<float>();
		textLines = new List<string>();
		lineHeightsTotal = 0;

		List<SpriteRenderer> currentLine = new List<SpriteRenderer>();
		List<SpriteRenderer> restOfLine;

		string currentTextLine = string.Empty;
		string restOfText;

		char currentChar = ' ';

		int lastWhitespace = 0;

		float currentLineWidth = 0;
		// A line is never shorter than lineSpacing; taller glyphs raise it below.
		float currentLineHeight = lineSpacing;

		float lastWhitespaceWidth = 0;
		float currentWordWidth = 0;

		Sprite currentSprite;
		Sprite insertSprite = null;
		GameObject gameObject;
		SpriteRenderer renderer;

		List<SpriteRenderer> insertedSprites = new List<SpriteRenderer>();

		// Only lowercase glyphs exist, so upper case renders with the same sprites.
		string lowerText = text.ToLower();

		for (int i = 0; i < lowerText.Length; i++)
		{
			currentChar = lowerText[i];

			// Inline sprite syntax: ~digits~, or ~digits followed by a non-digit, selects
			// spriteInserts[digits]. After parsing, i is set so the loop resumes after the closing
			// tilde or at the non-digit, and the chosen sprite is then laid out like a glyph.
			// Example: in "~2~x" insert 2 is drawn, then x. An empty number, as in "~x", or an
			// index past the array drops the tilde and draws nothing for it.
			if(currentChar == '~' && i < lowerText.Length - 1 && spriteInserts != null)
			{
				string extractor = string.Empty;
				int di = i + 1;
				for(; di < lowerText.Length; di++)
				{
					currentChar = lowerText[di];
					if(currentChar == '~')
					{
						di++;
						break;
					}
					if(currentChar < '0' || currentChar > '9') 
					{
						break;
					}
					extractor += currentChar;
				}

				i = di - 1;

				if(extractor != string.Empty)
				{
					int index = Int32.Parse(extractor);
					if(index < spriteInserts.Length)
					{
						insertSprite = spriteInserts[index];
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
			else if(currentChar == '\n' || currentChar == '\r' || currentChar == '|')
			{
				// Newline, carriage return and the pipe character all end the current line and
				// start a fresh one with reset width and height.
				lines.Add(currentLine);
				textLines.Add(currentTextLine);
				lineWidths.Add(currentLineWidth);
				lineHeights.Add(currentLineHeight);
				lineHeightsTotal += currentLineHeight;

				currentLineWidth = 0;
				lastWhitespaceWidth = 0;
				lastWhitespace = 0;
				currentWordWidth = 0;
				currentLineHeight = lineSpacing;
				currentTextLine = string.Empty;

				currentLine = new List<SpriteRenderer>();
				continue;
			}

			if(characters.ContainsKey(currentChar) || insertSprite != null)
			{
				if(insertSprite == null) 
				{
					currentSprite = characters[currentChar];
				}
				else
				{
					currentSprite = insertSprite;
				}

				// reuse sprites
				if(spritePool.Count > 0)
				{
					renderer = spritePool.Pop();
					gameObject = renderer.gameObject;
					renderer.enabled = visible;
					gameObject.name = "char-"+currentChar+""+i;
				}
				// make sprites from scratch
				else
				{
					gameObject = new GameObject("char-"+currentChar+""+i);
					renderer = gameObject.AddComponent<SpriteRenderer>();
					renderer.enabled = visible;
				}

				gameObject.transform.SetParent(transform);
				gameObject.transform.localScale = defaultScale;


				renderer.sprite = currentSprite;

				// Inserted sprites keep their own colors, so they are tinted white rather than
				// with color.
				if(currentSprite == insertSprite)
				{
					renderer.color = Color.white;
					insertedSprites.Add(renderer);
				}
				else 
				{
					renderer.color = color;
				}

				renderer.sortingLayerName = sortingLayerName;

				// if this line is tallest
				if(currentSprite.rect.height > currentLineHeight) currentLineHeight = currentSprite.rect.height;

				insertSprite = null;

				// Tracking goes only between two consecutive glyphs, never at line start or after
				// a space.
				if(currentLine.Count > 0 && currentLine[currentLine.Count-1] != null)
				{
					currentLineWidth += tracking;
					currentWordWidth += tracking;
				}

				float w = currentSprite.rect.width;

				currentWordWidth += w;
				currentLineWidth += w;

				currentLine.Add(renderer);
				currentTextLine += currentChar;
			}
			else
			{
				// On the first space after a word, remember the line width up to that word's end,
				// which becomes the recorded width if the line wraps here.
				if(currentLine.Count > 0 && currentLine[currentLine.Count-1] != null)
				{
					lastWhitespaceWidth = currentLineWidth;
				}

				currentLineWidth += whitespaceLength;

				currentLine.Add(null);
				currentTextLine += " ";

				// Index just past the space, where the next word begins; it is the split point for
				// wrapping.
				lastWhitespace = currentLine.Count;
				currentWordWidth = 0;
			}

			// currentLine and currentTextLine hold one entry per laid-out char, so an index into
			// one also indexes the other when splitting.
			if(currentLineWidth > width - border*2 && wordWrap) 
			{
				// No space on this line yet: a single word is wider than the area, so its last
				// glyph is moved onto a new line by itself.
				if(lastWhitespace == 0 && currentLine[currentLine.Count-1] != null)
				{
					// put the whitespace at the end of this line
					SpriteRenderer temp = currentLine[currentLine.Count-1];
					float w = temp.sprite.rect.width;

					currentLineWidth -= tracking + w;

					currentLine.Remove(temp);

					char lastChar = currentTextLine[currentTextLine.Length-1];
					currentTextLine = currentTextLine.Substring(0, currentTextLine.Length-1);

					lines.Add(currentLine);
					textLines.Add(currentTextLine);
					lineWidths.Add(currentLineWidth);
					lineHeights.Add(currentLineHeight);
					lineHeightsTotal += currentLineHeight;

					currentLineWidth = w;

					currentLineHeight = lineSpacing;
					lastWhitespaceWidth = 0;
					lastWhitespace = 0;
					currentWordWidth = w;

					currentLine = new List<SpriteRenderer>{temp};
					currentTextLine = string.Empty + lastChar;
				}
				else
				{
					// The partial word after the last space moves to the next line, and the
					// finished line records its width without the trailing space. Example with
					// 8-wide glyphs, no tracking, spaces of 4 and width 48: "abc defgh" reaches 52
					// at f, so "abc " is stored with width 24 and the new line starts at 24
					// holding "def".
					restOfLine = currentLine.Splice(lastWhitespace, currentLine.Count - lastWhitespace);
					restOfText = currentTextLine.Substring(lastWhitespace, currentTextLine.Length  - lastWhitespace);

					lines.Add(currentLine);
					textLines.Add(currentTextLine);
					lineWidths.Add(lastWhitespaceWidth);
					lineHeights.Add(currentLineHeight);
					lineHeightsTotal += currentLineHeight;

					lastWhitespaceWidth = 0;

					lastWhitespace = 0;
					currentLine = restOfLine;
					currentTextLine = restOfText;
					currentLineWidth = currentWordWidth;
				}
			}
		}

		// Flushes the last line, which may be empty if the text ended in a line break.
		lines.Add(currentLine);
		textLines.Add(currentTextLine);
		lineWidths.Add(currentLineWidth);
		lineHeights.Add(currentLineHeight);
		lineHeightsTotal += currentLineHeight;

		Vector3 pos = new Vector3(0, 0, -0.01f);
		float lineY = 0;
		float lineX = 0;
		float cLineY = 0;

		// cLineY starts at the top of the text block for the chosen vertical alignment, then steps
		// down by each line's height. Example: two centered lines of height 8 give cLineY 8, so
		// the line centers fall at 4 and -4.
		if(alignVert == AlignVert.TOP)
			cLineY = Mathf.Round( (height*0.5f) - (border));
		else if(alignVert == AlignVert.CENTER)
			cLineY = Mathf.Round( (lineHeightsTotal*0.5f) );
		else if(alignVert == AlignVert.BOTTOM)
			cLineY = Mathf.Round( (-height*0.5f) + (lineHeightsTotal + border) );

		for (int j = 0; j < lines.Count; j++)
		{
			lineY = 0;
			lastWhitespace = 0;

			if(lines[j].Count > 0)
			{
				if(alignHoriz == AlignHoriz.LEFT)
					lineX = Mathf.Round( (-width*0.5f) + border);
				else if(alignHoriz == AlignHoriz.CENTER)
					lineX = Mathf.Round( -lineWidths[j]*0.5f);
				else if(alignHoriz == AlignHoriz.RIGHT)
					lineX = Mathf.Round( (width*0.5f) - (lineWidths[j] + border));
			}

			cLineY -= lineHeights[j] * 0.5f;

			for (int i = 0; i < lines[j].Count; i++)
			{
				renderer = lines[j][i];

				// lineY here is a horizontal cursor; each glyph advances it by half its width
				// before and after placing, so its center lands mid-slot.
				if(renderer != null)
				{
					// our first renderer spriteto be drawn, no more
					// tracking requried because we don't move anywhere
					// before we draw
					if(i > lastWhitespace) lineY += tracking;

					// move y position to the x of this sprite
					lineY += renderer.sprite.rect.width*0.5f;

					pos.x = lineX + lineY;
					pos.y = cLineY;
					renderer.gameObject.transform.localPosition = pos;

					lineY += renderer.sprite.rect.width*0.5f;
				}
				else // add whitespace length
				{
					lineY += whitespaceLength;
					// Marks the next index as following a space, so that glyph gets no tracking,
					// matching the widths measured earlier.
					lastWhitespace = i+1;
				}
			}

			cLineY -= lineHeights[j] * 0.5f;
		}


		// Shifts each inserted sprite by the center of its bounds, so a sprite whose pivot is off
		// center still sits centered in its slot.
		foreach (var item in insertedSprites)
		{
			var insertPos = new Vector3(
				item.sprite.bounds.min.x + (item.sprite.bounds.size.x / 2.0f),
				item.sprite.bounds.min.y + (item.sprite.bounds.size.y / 2.0f)
				);

			item.gameObject.transform.localPosition -= insertPos;
		}
	}
}
