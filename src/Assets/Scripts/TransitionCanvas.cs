using UnityEngine;
using UnityEngine.SceneManagement;

// Made from prefab for each scene change: slides over the screen, loads the scene, slides away,
// then current is null again. One at a time.
public class TransitionCanvas : MonoBehaviour {
  public enum Mode { SLIDE }

  public const int SLIDE_FRAMES = 10;

  public static TransitionCanvas current;
  public static GameObject prefab;

  public string scene;
  public Mode mode;
  public System.Action whenCovered;
  public bool covered;
  public int count;

  public static void ToScene(string scene, System.Action whenCovered = null, Mode mode = Mode.SLIDE) {
    if (current != null) return;
    GameObject obj = Instantiate(prefab);
    obj.SetActive(true);
    DontDestroyOnLoad(obj);
    current = obj.GetComponent<TransitionCanvas>();
    current.scene = scene;
    current.whenCovered = whenCovered;
    current.mode = mode;
    current.count = SLIDE_FRAMES;
  }

  void Update() {
    count--;
    float x = (covered ? count - SLIDE_FRAMES : count) * CameraControl.WIDTH / SLIDE_FRAMES;
    transform.localPosition = new Vector3(x, 0, 0);
    if (count > 0) return;
    if (covered) {
      current = null;
      Destroy(gameObject);
      return;
    }
    covered = true;
    count = SLIDE_FRAMES;
    if (whenCovered != null) whenCovered();
    SceneManager.LoadScene(scene);
  }
}
