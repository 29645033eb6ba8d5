/*
 * Holds scene references for a demo: a sample asset, a title text, a waveform image, a playback
 * marker and an audio source.
 */
namespace Assets.SimpleAudioLibrary.Demo
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Тестовый скрипт для проверки функций SimpleAudioLibrary.
    /// </summary>
    public class Demo : MonoBehaviour
    {
        public Object AudioSample;

        public Text Title;

        public Image Histogram;

        public RectTransform PlaybackPosition;

        public AudioSource AudioSource;
    }
}
