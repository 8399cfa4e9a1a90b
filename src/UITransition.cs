using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Fade-in out transitions.
/// </summary>
public class UITransition : MonoBehaviour 
{
    /// <summary>
    /// Images
    /// </summary>
    private List<Image> images = new List<Image>();

    /// <summary>
    /// Texts.
    /// </summary>
    private Text[] texts;

    /// <summary>
    /// Current transition time.
    /// </summary>
    private float transitionTime = 1.0f;

    /// <summary>
    /// Time.
    /// </summary>
    private float showTime = 0.0f;

    /// <summary>
    /// Alpha.
    /// </summary>
    private float alpha = 0.0f;

    /// <summary>
    /// Whether we need to fade in or out
    /// </summary>
    private bool fadeIn = true;

    /// <summary>
    /// alpha speed
    /// </summary>
    private float speed = 0.0f;

    /// <summary>
    /// Guards Init, because Awake and outside callers may both call it.
    /// </summary>
    private bool init;

    /// <summary>
    /// old alpha value
    /// </summary>
    private float oldAlpha;

    private void Awake()
    {
        Init();
    }

    /// <summary>
    /// Starts every child text and image fully transparent, inactive ones included, so the first
    /// FadeIn begins from zero.
    /// </summary>
    public void Init()
    {
        if (init)
        {
            return;
        }

        init = true;

        Color startColor = Color.white;

        // hide all texts
        texts = GetComponentsInChildren<Text>(true);
        for (int i = 0; i < texts.Length; i++)
        {
            startColor = texts[i].color;
            startColor.a = 0.0f;

            texts[i].color = startColor;
        }

        // hide all images
        Image[] m_images = GetComponentsInChildren<Image>(true);
        for (int i = 0; i < m_images.Length; i++)
        {
            // Images that carry a UISwitch are left out, so their alpha is never faded.
            if (m_images[i].GetComponent<UISwitch>() == null)
            {
                images.Add(m_images[i]);
                startColor = m_images[i].color;
                startColor.a = 0.0f;
                images[images.Count - 1].color = startColor;
            }
        }
    }

    /// <summary>
    /// Fades out
    /// </summary>
    /// <param name="fadeTime"> Fade time. </param>
    public void FadeOut(float fadeTime)
    {
        transitionTime = fadeTime;
        fadeIn = false;
        showTime = Time.time;
        // The fade-out starts from the current alpha, so interrupting a half-finished fade-in does
        // not make it jump to fully opaque.
        oldAlpha = alpha;
        alpha = 1.0f;

        // A fadeTime of zero gives an infinite speed, so the fade finishes on the next frame.
        speed = 1.0f / transitionTime;
    }

    /// <summary>
    /// Fades the in.
    /// </summary>
    /// <param name="fadeTime"> Fade time.</param>
    public void FadeIn(float fadeTime)
    {
        transitionTime = fadeTime;
        fadeIn = true;

        // Time.time stands in for "fade running"; a fade started at exactly time zero would never
        // run.
        showTime = Time.time;

        alpha = 0.0f;

        speed = 1.0f / transitionTime;
    }

    /// <summary>
    /// Determines whether this instance is in fade.
    /// </summary>
    /// <returns><c>true</c> if this instance is in fade; otherwise, <c>false</c>.</returns>
    public bool IsInFade()
    {
        return showTime != 0.0f;
    }

    /// <summary>
    /// Raises the update event.
    /// </summary>
    void Update()
    {
        if (showTime != 0.0f)
        {
            // Example: speed 2 (0.5 s fade), 0.2 s elapsed, gives alpha 0.4 on fade-in, or
            // oldAlpha − 0.4 on fade-out.
            float realAlpha = (Time.time - showTime) * speed;
            if (!fadeIn)
            {
                realAlpha = oldAlpha - realAlpha;
            }

            if ((realAlpha > 0.0f && !fadeIn)  || (realAlpha < 1.0f && fadeIn))
            {
                Fade(realAlpha);
            }
            else
            {
                // finished
                realAlpha = (fadeIn) ? 1.0f : 0.0f;
                showTime = 0.0f;

                Fade(realAlpha);
            }
        }
    }

    /// <summary>
    /// Hide does not stop a running fade; the next Update will overwrite the alpha.
    /// </summary>
    public void Hide()
    {
        Color nClr = Color.white;
        for (int i = 0; i < texts.Length; i++)
        {
            nClr = texts[i].color;
            nClr.a = 0.0f;
            texts[i].color = nClr;
        }

        for (int i = 0; i < images.Count; i++)
        {
            nClr = images[i].color;
            nClr.a = 0.0f;
            images[i].color = nClr;
        }
    }

    /// <summary>
    /// Fade in/out text and image
    /// </summary>
    /// <param name="newAlpha">New alpha.</param>
    public void Fade(float newAlpha)
    {
        Color nClr = Color.white;

        alpha = newAlpha;

        for (int i = 0; i < texts.Length; i++)
        {
            nClr = texts[i].color;
            nClr.a = alpha;
            texts[i].color = nClr;
        }

        for (int i = 0; i < images.Count; i++)
        {
            nClr = images[i].color;
            nClr.a = alpha;
            images[i].color = nClr;
        }
    }

    /// <summary>
    /// Stop this transition
    /// </summary>
    public void Stop()
    {
        showTime = 0.0f;
    }

    /// <summary>
    /// A fade cut off by switching the object off is not left running for the next show.
    /// </summary>
    private void OnDisable()
    {
        Stop();
    }
}
