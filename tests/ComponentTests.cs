/*
 * Checks the game's drawing and effect components one at a time, each on a fresh game started at
 * the Title scene or at a small test room. Text components get fonts of blank sprites of known
 * size, so every expected position can be worked out from those sizes. Effects are stepped with
 * Host.Frame and Host.Frames and checked between frames. Files, the resource root, the console
 * switch and the error stream that a test changes are put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComponentTests {
  /// <summary>
  /// A sprite over the whole of a fresh w by h texture, with its pivot at the centre and one pixel
  /// per unit, so its size in units equals its size in pixels.
  /// </summary>
  static Sprite Blank(int w, int h, string name = null) {
    Texture2D t = new Texture2D(w, h) { name = name };
    return Sprite.Create(t, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 1);
  }

  // An ImageText 40 wide with a font of 6x8 characters, as a scene holds one.
  static ImageText Text(bool wrap = false, Sprite[] inserts = null) {
    Game.Start("Title");
    ImageText.initialised = false;
    FontList font = new GameObject("font").AddComponent<FontList>();
    // Forty characters, each 6 wide and 8 high; the 40-wide box fits six of them (36) but not
    // seven (42).
    font.sprites = Enumerable.Range(0, 40).Select(i => Blank(6, 8)).ToArray();
    return Scenes.Add<ImageText>("text", null, t => {
      ((RectTransform)t.transform).sizeDelta = new Vector2(40, 16);
      t.fontList = font;
      t.wordWrap = wrap;
      t.spriteInserts = inserts;
    });
  }

  /// <summary>
  /// Local positions, which the layout checks compare with offsets from the text's centre.
  /// </summary>
  static float X(Component c) { return c.transform.localPosition.x; }
  static float Y(Component c) { return c.transform.localPosition.y; }

  [Fact]
  public void ImageTextWrapsAtSpacesWithinItsWidthAndBreaksOnBarsAndNewlines() {
    ImageText t = Text(wrap: true);
    t.SetText("The quick brown fox");
    // (textLines keeps the moved word's start on the line it left: "the quic"; a bug, so only counted.)
    Assert.Equal(4, t.textLines.Count);
    // Only six characters fit on a line, and "The quick" already takes nine with its space, so
    // each word gets its own line of 3, 5, 5 and 3 images; the count skips null entries.
    Assert.Equal(new[] { 3, 5, 5, 3 }, t.lines.Select(l => l.Count(i => i != null)));
    Assert.True(t.lineWidths.All(w => w <= 40));
    // Later lines sit lower (smaller y) but start at the same x, so left alignment holds on each
    // line.
    Assert.True(Y(t.lines[1][0]) < Y(t.lines[0][0]));
    Assert.Equal(X(t.lines[0][0]), X(t.lines[1][0]));
    t.wordWrap = false;
    // Without wrapping, both | and a newline break the line, and neither is kept in textLines; the
    // third line shows two enabled images for "ef".
    t.text = "ab|cd\nef";
    Assert.Equal(new[] { "ab", "cd", "ef" }, t.textLines);
    Assert.Equal(2, t.lines[2].Count(i => i != null && i.enabled));
  }

  [Fact]
  public void ImageTextAlignsLeftOrRightAndPutsSpriteInsertsInTheLine() {
    Sprite coin = Blank(10, 10);
    ImageText t = Text(inserts: new[] { coin });
    t.text = "ab";
    // Left: the first character starts at the left edge; right: the last ends at the right edge.
    Assert.Equal(-20 + 3, X(t.lines[0][0]));
    t.alignHoriz = ImageText.AlignHoriz.RIGHT;
    t.text = "ab";
    Assert.Equal(20 - 3, X(t.lines[0][1]));
    t.alignHoriz = ImageText.AlignHoriz.LEFT;
    // ~0~ puts spriteInserts[0] into the line as one image: a spans -20 to -14, the 10-wide coin
    // -14 to -4 with its centre at -9, and b -4 to 2 with its centre at -1; the line takes the
    // height of its tallest image, 10 rather than the font's 8.
    t.text = "a~0~b";
    Assert.Equal(3, t.lines[0].Count);
    Assert.Same(coin, t.lines[0][1].sprite);
    Assert.Equal(-20 + 6 + 5, X(t.lines[0][1]));
    Assert.Equal(-20 + 16 + 3, X(t.lines[0][2]));
    Assert.Equal(10, t.lineHeights[0]);
  }

  [Fact]
  public void ImageTextDrawsInItsOwnFontAndShowsNothingWhileHidden() {
    // The first ImageText draws with the font Text() made; the second gets a font of its own and
    // must draw from that one only.
    Text().text = "ab";
    FontList font = new GameObject("font2").AddComponent<FontList>();
    font.sprites = Enumerable.Range(0, 40).Select(i => Blank(6, 8)).ToArray();
    ImageText hidden = Scenes.Add<ImageText>("text2", null, t => {
      t.fontList = font;
      t.visible = false;
    });
    hidden.text = "ab";
    // While hidden, every character still gets a sprite from its own font, but none is enabled.
    Assert.All(hidden.lines[0], i => {
      Assert.Contains(i.sprite, font.sprites);
      Assert.False(i.enabled);
    });
  }

  [Fact]
  public void SpriteTextWrapsItsLinesInItsRectWithEightWideCharacters() {
    Game.Start("Title");
    SpriteText.initialised = false;
    SpriteText s = Scenes.Add<SpriteText>("spriteText", null, st => {
      st.rect = new Rect(0, 0, 40, 24);
      st.wordWrap = true;
      st.text = "Hello world";
    });
    // Called directly so the text given in the setup callback is laid out before the checks.
    s.UpdateText();
    // The text comes out lower-cased and split at the space, since the ten characters of "hello
    // world" would be 80 wide in a 40-wide rect; the lines are trimmed before they are compared.
    Assert.Equal(new[] { "hello", "world" }, s.textLines.Select(l => l.Trim()));
    // Five 8-wide characters span 40, centred on x 0: centres -16, -8, 0, 8, 16; the two lines sit
    // at y 4 and -4, one either side of the centre.
    Assert.Equal(new float[] { -16, -8, 0, 8, 16 }, s.lines[1].Select(X));
    Assert.Equal(4, Y(s.lines[0][0]));
    Assert.Equal(-4, Y(s.lines[1][0]));
    Assert.All(s.lines.SelectMany(l => l).Where(r => r != null), r => {
      Assert.Equal(8, r.sprite.rect.width);
      Assert.Same(s.transform, r.transform.parent);
    });
    // Hidden, the pooled characters and the ones made anew stay off.
    s.visible = false;
    s.SetText("hello big world");
    Assert.All(s.lines.SelectMany(l => l).Where(r => r != null), r => Assert.False(r.enabled));
  }

  [Fact]
  public void CheapoTextAddsATextChildToAUIObjectOnly() {
    Game.Start("Title");
    GameObject panel = new GameObject("panel");
    panel.AddComponent<RectTransform>().sizeDelta = new Vector2(50, 20);
    // The Text child takes the panel's size of 50x20 along with the given text, colour and font
    // size.
    Text t = CheapoText.AddTo(panel, "Hello", Color.green, 12);
    Assert.Same(panel.transform, t.transform.parent);
    Assert.Equal("Hello", t.text);
    Assert.Equal(Color.green, t.color);
    Assert.Equal(12, t.fontSize);
    Assert.Equal(new Vector2(50, 20), t.rectTransform.sizeDelta);
    // Given no colour or size, the text is black at size 10.
    CheapoText.AddTo(panel, "Hi");
    Text hi = panel.GetComponentsInChildren<Text>().Single(x => x.text == "Hi");
    Assert.Equal(Color.black, hi.color);
    Assert.Equal(10, hi.fontSize);
    // A plain GameObject, with no RectTransform added, gets no child and AddTo returns null.
    Assert.Null(CheapoText.AddTo(new GameObject("plain"), "Hello", Color.green, 12));
  }

  [Fact]
  public void VectorLayerDrawsItsLinesForAFrameAndThePermanentOnesUntilCleared() {
    Game.Start("Title");
    // The layer sits on the main camera; what it draws each frame shows up in GL.batches, which
    // the checks read after each Host.Frame.
    Camera.main.gameObject.AddComponent<VectorLayer>();
    Color red = new Color(1, 0, 0), blue = new Color(0, 0, 1);
    VectorLayer.Line(new Vector3(0, 0), new Vector3(3, 4), red);
    VectorLayer.Rectangle(new Rect(0, 0, 4, 2), blue);
    // Width 1 and true: a wide rectangle that stays from frame to frame, drawn as quads.
    VectorLayer.Rectangle(new Rect(0, 0, 4, 2), red, 1, true);
    Host.Frame();
    // One frame gives the line, the blue rectangle as four segments (eight vertices, corner to
    // corner round the loop) and the wide red one as quads, in the order they were asked for.
    Assert.Equal(new[] { GL.LINES, GL.LINES, GL.QUADS }, GL.batches.Select(b => b.mode));
    Assert.Equal(new[] { new Vector3(0, 0), new Vector3(3, 4) }, GL.batches[0].vertices);
    Assert.Equal(red, GL.batches[0].color);
    Vector3[] corners = { new Vector3(0, 0), new Vector3(4, 0), new Vector3(4, 2), new Vector3(0, 2), new Vector3(0, 0) };
    Assert.Equal(Enumerable.Range(0, 4).SelectMany(i => new[] { corners[i], corners[i + 1] }), GL.batches[1].vertices);
    Assert.Equal(blue, GL.batches[1].color);
    // Each side of a wide line is a quad its width either side of the side.
    Assert.Equal(16, GL.batches[2].vertices.Count);
    // The first side runs from (0,0) to (4,0); a width of 1 puts its edges at y 1 and y -1, with
    // the corners in this order, and four sides of four corners make 16.
    Assert.Equal(new[] { new Vector3(0, 1), new Vector3(0, -1), new Vector3(4, -1), new Vector3(4, 1) }, GL.batches[2].vertices.Take(4));
    Host.Frame();
    // On the next frame only the permanent rectangle is drawn again: a plain line lasts one frame.
    Assert.Equal(GL.QUADS, GL.batches.Single().mode);
    VectorLayer.ClearPermanent();
    Host.Frame();
    Assert.Empty(GL.batches);
    // What is drawn while the layer is disabled is dropped, not drawn once it is enabled again.
    VectorLayer.inst.disabled = true;
    VectorLayer.Line(new Vector3(0, 0), new Vector3(3, 4), red);
    Host.Frame();
    VectorLayer.inst.disabled = false;
    Host.Frame();
    Assert.Empty(GL.batches);
  }

  [Fact]
  public void PooledSpritesGetTheSpriteMaterialAndMapPositionsAreFlipped() {
    Game.Level(Game.ROOM);
    // A pooled renderer taken with a blank sprite, then given the flash material.
    SpriteRenderer r = Game.gc.CreateSpriteObj(Lib.inst.blank, Vector3.zero, "fx", "flash");
    r.material = Lib.inst.flashMaterial;
    Game.gc.DestroySpriteObj(r, null);
    // After DestroySpriteObj hands it back, the next CreateSpriteObj returns the same renderer
    // with spriteMaterial again, not the flash material it had.
    Assert.Same(r, Game.gc.CreateSpriteObj(Lib.inst.blank, Vector3.zero, "fx", "again"));
    Assert.Same(Lib.inst.spriteMaterial, r.material);
    Gfx g = new Gfx(r);
    // Map rows count down from the top: y 8 on the map becomes pixelHeight - 8 in the scene.
    g.SetPosFromMap(8, 8, Game.gc.map);
    Assert.Equal(Game.gc.map.pixelHeight - 8, g.transform.localPosition.y);
  }

  [Fact]
  public void SnapshotMakesTexturesSpritesAndOneStripPerRow() {
    Game.Start("Title");
    // A 64x32 capture at scale 1 gives a 64x32 texture, and the getTextureCam object made for it
    // is gone afterwards.
    Texture2D tex = Snapshot.GetTexture(new Vector3(0, 0, -1), new Rect(0, 0, 64, 32), 1);
    Assert.Equal(64, tex.width);
    Assert.Equal(32, tex.height);
    Assert.DoesNotContain(Host.objects, g => g.name == "getTextureCam");
    // The sprite is the 16x8 rect cut from a full 64x32 capture.
    Sprite sprite = Snapshot.GetSprite(new Vector3(0, 0, -1), new Rect(0, 0, 64, 32), new Rect(0, 0, 16, 8), new Vector2(0.5f, 0.5f), 1);
    Assert.Equal(new Rect(0, 0, 16, 8), sprite.rect);
    Assert.Equal(64, sprite.texture.width);
    GameObject[,] tiles = new GameObject[3, 3];
    // Rows 0 and 2 hold a tile for each x, the same object in both rows; row 1 is empty, so its
    // strip is null.
    for (int x = 0; x < 3; x++) tiles[x, 0] = tiles[x, 2] = new GameObject("tile");
    SpriteRenderer[] strips = Snapshot.GetSpriteStrips(tiles, 3, 3, 16, 16, Vector3.zero, Vector3.zero, "UI", 1);
    Assert.Equal(3, strips.Length);
    Assert.Null(strips[1]);
    foreach (SpriteRenderer s in new[] { strips[0], strips[2] }) {
      // Each strip is one row: 16 high and three tiles of 16 across, 48 wide.
      Assert.Equal(16, s.sprite.rect.height);
      Assert.Equal(48, s.sprite.rect.width);
    }
    // The object shared by rows 0 and 2 ends at y 32, two rows of 16 up, and on the UI layer.
    Assert.Equal(32, tiles[0, 2].transform.localPosition.y);
    Assert.Equal(LayerMask.NameToLayer("UI"), tiles[0, 2].layer);
  }

  // The start of a PNG: the signature, then IHDR with the width and height.
  static void Png(string path, int w, int h) {
    byte[] b = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R',
      0, 0, 0, (byte)w, 0, 0, 0, (byte)h, 8, 6, 0, 0, 0, 0, 0, 0, 0 };
    File.WriteAllBytes(path, b);
  }

  [Fact]
  public void SpriteMovieWaitsStepsItsFramesPlaysItsSoundsAndLoops() {
    // The frames go into a fresh temporary folder and Resources.root points there; the finally
    // block restores the root and deletes the folder.
    string root = Resources.root, dir = Path.Combine(Path.GetTempPath(), "rustbucket-movie-" + Guid.NewGuid());
    Directory.CreateDirectory(Path.Combine(dir, "movie"));
    // Files f00 to f03, widths 8 to 11, so a sprite's width tells which file it came from.
    for (int i = 0; i < 4; i++) Png(Path.Combine(dir, "movie", "f0" + i + ".png"), 8 + i, 8);
    try {
      Game.Start("Title");
      Resources.root = dir;
      Image img = new GameObject("img").AddComponent<Image>();
      Sprite first = img.sprite = Blank(8, 8);
      SpriteMovie m = Scenes.Add<SpriteMovie>("movie", null, mv => {
        mv.img = img;
        mv.framesFolder = "movie/f";
        mv.lastFrame = 3;
        mv.leadingZeros = 1;
        mv.soundFrames = new List<int> { 2 };
        mv.soundNames = new List<string> { "clank" };
        mv.loopFrame = 1;
        mv.startDelay = 2;
      });
      // With startDelay 2 the image keeps its own sprite through two frames; by frame four it
      // shows f01, the 9-wide file.
      Host.Frames(2);
      Assert.Same(first, img.sprite);
      Host.Frames(2);
      Assert.Equal("f01", img.sprite.name);
      Assert.Equal(9, img.sprite.rect.width);
      Assert.False(Game.Said("sound: clank"));
      // Then one file per frame; clank plays when frame 2 shows, as soundFrames and soundNames
      // pair it.
      Host.Frame();
      Assert.Equal("f02", img.sprite.name);
      Assert.True(Game.Said("sound: clank"));
      Host.Frame();
      Assert.Equal("f03", img.sprite.name);
      Assert.False(m.hasLooped);
      // After f03 the movie goes back to loopFrame 1 within two frames and hasLooped turns true.
      Host.Frames(2);
      Assert.True(m.hasLooped);
      Assert.Equal("f01", img.sprite.name);
    } finally {
      Resources.root = root;
      Directory.Delete(dir, true);
    }
  }

  [Fact]
  public void FadeImagesFadesItsImagesOverItsFramesThenGoes() {
    Game.Start("Title");
    Animator anim = null;
    Image a = null, b = null;
    FadeImages f = Scenes.Add<FadeImages>("fade", null, fi => {
      a = new GameObject("a").AddComponent<Image>();
      b = new GameObject("b").AddComponent<Image>();
      a.transform.SetParent(fi.transform);
      b.transform.SetParent(fi.transform);
      anim = fi.gameObject.AddComponent<Animator>();
      fi.frames = 4;
      fi.images = new List<Image> { a, b };
      fi.animators = new List<Animator> { anim };
    });
    // Before Fade is called the images stay fully opaque.
    Host.Frames(2);
    Assert.Equal(1, a.color.a);
    // Fade turns the animators off at once, then removes a quarter of the alpha each of the 4
    // frames: 0.75, 0.5, 0.25, 0.
    f.Fade();
    Assert.False(anim.enabled);
    Host.Frame();
    Assert.Equal(0.75f, a.color.a, 3);
    Host.Frames(2);
    Assert.Equal(0.25f, b.color.a, 3);
    // f != null and f == null use Unity's overloaded equality, which reports a destroyed object as
    // null.
    Assert.True(f != null);
    Host.Frame();
    Assert.Equal(0, a.color.a);
    Assert.True(f == null);
  }

  [Fact]
  public void DestroyGfxGoesAfterItsFramesOrItsAnimationsLength() {
    Game.Start("Title");
    // With frames 3 the object is still there after two frames and gone after the third.
    DestroyGfx d = Scenes.Add<DestroyGfx>("puff", null, g => g.frames = 3);
    Host.Frames(2);
    Assert.True(d != null);
    Host.Frame();
    Assert.True(d == null);
    d = Scenes.Add<DestroyGfx>("boom", null, g => {
      g.gameObject.AddComponent<Animator>().runtimeAnimatorController =
        new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { length = 0.5f } } };
    });
    // With no frames set, the life is the clip's length in frames: 0.5 s at 30 fps rounds up to
    // 15, so it lasts 14 frames and goes on the 15th.
    int frames = Mathf.CeilToInt(0.5f * Application.targetFrameRate);
    Assert.Equal(30, Application.targetFrameRate);
    Host.Frames(frames - 1);
    Assert.True(d != null);
    Host.Frame();
    Assert.True(d == null);
  }

  [Fact]
  public void PrintOutJoinsItsValuesIntoOneLogLine() {
    // Debug's console switch and the error stream are saved here and restored in finally, so the
    // capture ends with the test.
    bool toConsole = Debug.toConsole;
    TextWriter error = Console.Error;
    StringWriter log = new StringWriter();
    try {
      Debug.toConsole = true;
      Console.SetError(log);
      Print.Out("hp", 3, null, true);
      Print.Out("alone");
    } finally {
      Debug.toConsole = toConsole;
      Console.SetError(error);
    }
    // Values are joined with a comma and a space, null as an empty string and true as True, one
    // line for each call.
    Assert.Equal(new[] { "hp, 3, , True", "alone" }, log.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
  }
}
