// Stand-in for the GAF animation plugin's movie clip components (GAF.Core): no movie data here.
using UnityEngine;

namespace GAF.Core {
  public class GAFMovieClip : MonoBehaviour { }
  public class GAFBakedMovieClip : MonoBehaviour { }
}
