// Stand-in for the camera image effects the game switches on and off (Unity's Standard Assets image effects and Amplify Motion).
using UnityEngine;

// Nothing is rendered: each effect is a behaviour whose enabled state the game sets and reads back.
public class BlurEffect : MonoBehaviour {}

public class DepthOfField34 : MonoBehaviour {}

public class BloomAndLensFlares : MonoBehaviour {}

public class SunShafts : MonoBehaviour {}

public class AmplifyMotionEffect : MonoBehaviour {}
