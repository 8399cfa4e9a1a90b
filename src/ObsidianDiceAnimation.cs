using UnityEngine;

public class ObsidianDiceAnimation : MonoBehaviour {
    // Use this for initialization
    void Start() {
        // A random offset and speed per die keep the dice from animating in step.
        GetComponent<Renderer>().material.SetFloat("_TimeOffset", Random.RandomRange(0f, 100f));
        GetComponent<Renderer>().material.SetFloat("_TimeScale", Random.RandomRange(0.9f, 1.1f));
    }

    // Update is called once per frame
    void Update() {
    }
}
