using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// Sounds queued during a frame play at its end, once a name, quieter with distance from the player;
// delayed ones wait their frames. Also the music and the buttons' sounds. The clips are missing: each
// name plays a blank placeholder clip.
public static class SoundManager {
  public const int HEARING_DIST = 12;

  class Queued {
    public string name;
    public float volume;
    public int delay;
  }

  static List<Queued> queue = new List<Queued>();
  static Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
  static AudioSource source;
  static AudioSource music;

  public static void Init() {
    GameObject obj = new GameObject("SoundManager");
    Object.DontDestroyOnLoad(obj);
    source = obj.AddComponent<AudioSource>();
    music = obj.AddComponent<AudioSource>();
    queue.Clear();
  }

  static AudioClip Clip(string name) {
    if (!clips.ContainsKey(name)) clips[name] = AudioClip.Create(name, 1, 1, 44100, false);
    return clips[name];
  }

  static float DistVolume(int dist) {
    return Mathf.Clamp01(1f - (float)dist / HEARING_DIST);
  }

  public static void QueueSound(string name, float volume = 1f) {
    QueueDelaySound(name, volume, 0);
  }

  // tag: the callers pass it, always empty; no sound here is told apart by it.
  public static void QueueDistSound(string name, int dist, string tag = "", float volume = 1f) {
    QueueDelaySound(name, volume * DistVolume(dist), 0);
  }

  public static void QueueDelaySound(string name, float volume, int delay) {
    queue.Add(new Queued { name = name, volume = volume, delay = delay });
  }

  public static void QueueDistDelaySound(string name, int dist, float volume, int delay) {
    QueueDelaySound(name, volume * DistVolume(dist), delay);
  }

  public static void PlaySound(string name, float volume = 1f) {
    if (volume > 0) source.PlayOneShot(Clip(name), volume);
  }

  // Once a frame: what is due plays, each name once at the loudest it was asked.
  public static void Main() {
    Dictionary<string, float> due = new Dictionary<string, float>();
    foreach (Queued q in queue.ToArray()) {
      if (q.delay-- > 0) continue;
      queue.Remove(q);
      if (!due.ContainsKey(q.name) || due[q.name] < q.volume) due[q.name] = q.volume;
    }
    foreach (KeyValuePair<string, float> d in due) PlaySound(d.Key, d.Value);
  }

  public static void PlayMusic(string name, float delay = 0f, bool loop = true) {
    if (music.isPlaying && music.clip.name == name) return;
    music.clip = Clip(name);
    music.loop = loop;
    music.PlayDelayed(delay);
  }

  public static void AddUIButtonSound(Button button) {
    button.onClick.AddListener(UIButtonSound);
  }

  public static void AddUIButtonSound(List<Button> buttons) {
    buttons.ForEach(AddUIButtonSound);
  }

  public static void UIButtonSound() {
    PlaySound("button");
  }

  public static void UIBackButtonSound() {
    PlaySound("button_back");
  }
}
