/*
 * Each frame, tints the attached Image with the gradient color sampled at t, which ranges from 0
 * to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class GPGradient : MonoBehaviour
{
    public Gradient gradient;

    [Range(0, 1f)]
    public float t;

    Image image;

    void Start()
    {
        image = GetComponent<Image>();
    }

    void Update()
    {        
        image.color = gradient.Evaluate(t);
    }
}
