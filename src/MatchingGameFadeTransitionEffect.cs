/*
 * Shows a full-screen colored fade with a message when a matching game starts or ends for the
 * local player. Start subscribes to the game system's start and end streams. The start stream is
 * filtered to games the player entered, and the end stream to games the player is playing. Both
 * subscriptions are bound to the game system's GameObject lifetime. FadeTramsit reuses one canvas
 * instance, tweens its image to fadeColor, holds, then tweens to clear and hides the canvas.
 */
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Managers.Outing;

public class MatchingGameFadeTransitionEffect : MonoBehaviour
{

    [SerializeField]
    private Canvas fadeEffectCanvasPrefab;
    [SerializeField]
    private MatchingGameSystem matchingGameSystem;
    [SerializeField]
    private Color fadeColor;
    [SerializeField]
    private float fadeInSecond = 0.5f;
    [SerializeField]
    private float fadeScreenKeepSecond = 3f;
    [SerializeField]
    private float fadeOutSecond = 0.5f;
    [Multiline]
    [SerializeField]
    private string startMessage= "プニュもぐたたき スタート";
    [Multiline]
    [SerializeField]
    private string endMessage = "プニュもぐたたき 終了";

    private Canvas _effectCanvas;
    private Image _image;
    private Text _messageText;

    void Start()
    {
        // With either reference missing, no subscriptions are made and the fade never appears.
        var invalid = (matchingGameSystem == null
                       || fadeEffectCanvasPrefab == null);
        if (invalid)
        {
            return;
        }

        matchingGameSystem.OnStartGameAsObservable.Where(_ => CanGameStart()).Subscribe(_ =>
        {
            //フェードトランジション表示
            FadeTramsit(startMessage);
        }).AddTo(matchingGameSystem.gameObject);

        matchingGameSystem.OnEndGameAsObservable.Where(_ => CanGameEnd()).Subscribe(_ =>
        {
            //フェードトランジション表示
            FadeTramsit(endMessage);
        }).AddTo(matchingGameSystem.gameObject);
    }

    private void FadeTramsit(string message)
    {
        if (_effectCanvas == null)
        {
            // Instantiated once and reused for later transitions.
            _effectCanvas = Instantiate(fadeEffectCanvasPrefab);
        }
        _effectCanvas.gameObject.SetActive(true);

        // The child Image and Text are looked up again on every transition. The Text is optional,
        // but the Image is used without a null check.
        _image = _effectCanvas.GetComponentInChildren<Image>();
        _messageText = _effectCanvas.GetComponentInChildren<Text>();
        if (_messageText != null)
        {
            _messageText.text = message;
        }
        _image.DOColor(fadeColor, fadeInSecond);
        // The delay counts from this call, not from the end of the fade-in, and ignores time
        // scale. With the defaults, the screen is fully colored from 0.5 s to 3 s, then fades out
        // by 3.5 s.
        DOVirtual.DelayedCall(fadeScreenKeepSecond, () =>
        {
            _image.DOColor(Color.clear, fadeOutSecond).OnComplete(() =>
            {
                if (_effectCanvas != null)
                {
                    _effectCanvas.gameObject.SetActive(false);
                }
            });
        }, true);
    }

    /// <summary>
    /// Start requires the local player to be among the entered players, while end requires them to
    /// be among the playing players.
    /// </summary>
    private bool CanGameStart()
    {
        return (matchingGameSystem.EntryPlayers.Contains(OutingPlayerManager.Instance.PlayerController));
    }

    private bool CanGameEnd()
    {
        return (matchingGameSystem.PlayingPlayers.Contains(OutingPlayerManager.Instance.PlayerController));
    }
}
