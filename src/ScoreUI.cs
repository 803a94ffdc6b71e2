/*
 * Draws the total and belly scores held by ScoreManager into TextMeshPro fields, legacy UI Text
 * fields, or both, depending on which are assigned. Start subscribes to the manager's three
 * events; if Instance is not set yet, WaitForScoreManager retries once. OnDestroy removes those
 * subscriptions. UpdateScoreDisplay rewrites the text on every change and remembers the last
 * values, so it can punch-scale a field when its number changes. A belly loss instead tints the
 * belly text with lostScoreColor for one second.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// UI компонент для отображения общего счёта и временных очков в живот.
/// Прикрепляется к Canvas или объекту UI.
/// </summary>
public class ScoreUI : MonoBehaviour
{
    [Header("Ссылки на UI")]
    [Tooltip("Текст для общего счёта (TextMeshPro)")]
    [SerializeField] private TextMeshProUGUI totalScoreText;
    
    [Tooltip("Текст для временных очков в животе (TextMeshPro)")]
    [SerializeField] private TextMeshProUGUI bellyScoreText;
    
    [Tooltip("Альтернатива: обычный UI Text для общего счёта")]
    [SerializeField] private Text totalScoreTextLegacy;
    
    [Tooltip("Альтернатива: обычный UI Text для временных очков")]
    [SerializeField] private Text bellyScoreTextLegacy;
    
    [Header("Настройки отображения")]
    [Tooltip("Префикс перед временными очками")]
    public string bellyPrefix = "(+";
    
    [Tooltip("Суффикс после временных очков")]
    public string bellySuffix = ")";
    
    [Tooltip("Скрывать belly score когда = 0")]
    public bool hideBellyWhenEmpty = true;
    
    [Header("Анимация")]
    [Tooltip("Анимировать изменение очков")]
    public bool animateChanges = true;
    
    [Tooltip("Длительность анимации изменения")]
    public float animationDuration = 0.3f;
    
    [Tooltip("Масштаб при анимации")]
    public float animationScale = 1.3f;
    
    [Header("Цвета")]
    [Tooltip("Цвет временных очков")]
    public Color bellyScoreColor = new Color(0.2f, 1f, 0.4f);
    
    [Tooltip("Цвет при потере очков")]
    public Color lostScoreColor = new Color(1f, 0.3f, 0.3f);
    
    /// <summary>
    /// Last drawn values, both starting at 0, so a first display with a nonzero total also punches
    /// the total field.
    /// </summary>
    private int lastTotalScore;
    private int lastBellyScore;
    /// <summary>
    /// Handle of the running belly punch, kept so that a new increase can stop it and start over.
    /// </summary>
    private Coroutine bellyAnimationCoroutine;

    private void Start()
    {
        // Подписка на события ScoreManager
        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.onScoreChanged.AddListener(UpdateScoreDisplay);
            ScoreManager.Instance.onScoreBanked.AddListener(OnScoreBanked);
            ScoreManager.Instance.onBellyScoreLost.AddListener(OnBellyScoreLost);
            
            // Инициализация
            UpdateScoreDisplay(ScoreManager.Instance.GetTotalScore(), ScoreManager.Instance.GetBellyScore());
        }
        else
        {
            Debug.LogWarning("ScoreUI: ScoreManager.Instance не найден! Подождите инициализации.");
            // The coroutine checks only once, 0.1 seconds later, and does not keep polling.
            StartCoroutine(WaitForScoreManager());
        }
        
        // Начальный цвет
        SetBellyTextColor(bellyScoreColor);
    }

    private System.Collections.IEnumerator WaitForScoreManager()
    {
        yield return new WaitForSeconds(0.1f);
        
        if (ScoreManager.Instance != null)
        {
            ScoreManager.Instance.onScoreChanged.AddListener(UpdateScoreDisplay);
            ScoreManager.Instance.onScoreBanked.AddListener(OnScoreBanked);
            ScoreManager.Instance.onBellyScoreLost.AddListener(OnBellyScoreLost);
            
            UpdateScoreDisplay(ScoreManager.Instance.GetTotalScore(), ScoreManager.Instance.GetBellyScore());
        }
    }

    /// <summary>
    /// Обновить отображение очков.
    /// </summary>
    private void UpdateScoreDisplay(int totalScore, int bellyScore)
    {
        // Общий счёт
        string totalText = totalScore.ToString();
        
        if (totalScoreText != null)
        {
            totalScoreText.text = totalText;
        }
        if (totalScoreTextLegacy != null)
        {
            totalScoreTextLegacy.text = totalText;
        }
        
        // Анимация изменения
        if (animateChanges && totalScore != lastTotalScore)
        {
            // Only the animation depends on animateChanges; the text above is written either way.
            AnimateTotalScore();
        }
        lastTotalScore = totalScore;
        
        // Временные очки в живот
        bool showBelly = bellyScore > 0 || !hideBellyWhenEmpty;
        // With the default prefix and suffix, a belly of 12 reads (+12). With hideBellyWhenEmpty
        // set and a belly of 0, the text is cleared and its object is deactivated.
        string bellyText = showBelly ? $"{bellyPrefix}{bellyScore}{bellySuffix}" : "";
        
        if (bellyScoreText != null)
        {
            bellyScoreText.text = bellyText;
            bellyScoreText.gameObject.SetActive(showBelly);
        }
        if (bellyScoreTextLegacy != null)
        {
            bellyScoreTextLegacy.text = bellyText;
            bellyScoreTextLegacy.gameObject.SetActive(showBelly);
        }
        
        // Анимация изменения belly score
        if (animateChanges && bellyScore != lastBellyScore && bellyScore > lastBellyScore)
        {
            // The belly field punches only when its value grows. Decreases show as the tint from
            // OnBellyScoreLost instead.
            AnimateBellyScore();
        }
        lastBellyScore = bellyScore;
    }

    /// <summary>
    /// Реакция на банкинг очков.
    /// </summary>
    private void OnScoreBanked(int amount)
    {
        // Punches the total even when animateChanges is off, because this call is not gated by
        // that flag.
        AnimateTotalScore();
        Debug.Log($"[ScoreUI] Забанкено: {amount}");
    }

    /// <summary>
    /// Реакция на потерю очков.
    /// </summary>
    private void OnBellyScoreLost(int amount)
    {
        // A zero loss is ignored, so the color never flashes without a change.
        if (amount <= 0) return;
        
        // Мигание красным при потере
        SetBellyTextColor(lostScoreColor);
        // Each loss starts its own one-second reset back to bellyScoreColor.
        StartCoroutine(ResetBellyColor());
    }

    private System.Collections.IEnumerator ResetBellyColor()
    {
        yield return new WaitForSeconds(1f);
        SetBellyTextColor(bellyScoreColor);
    }

    private void SetBellyTextColor(Color color)
    {
        if (bellyScoreText != null)
        {
            bellyScoreText.color = color;
        }
        if (bellyScoreTextLegacy != null)
        {
            bellyScoreTextLegacy.color = color;
        }
    }

    // === Анимации ===
    
    private void AnimateTotalScore()
    {
        // The TextMeshPro field takes priority: when both fields are assigned, only the TMP one is
        // punched.
        if (totalScoreText != null)
        {
            StartCoroutine(PunchScale(totalScoreText.transform));
        }
        else if (totalScoreTextLegacy != null)
        {
            StartCoroutine(PunchScale(totalScoreTextLegacy.transform));
        }
    }

    private void AnimateBellyScore()
    {
        // Прерываем предыдущую анимацию
        if (bellyAnimationCoroutine != null)
        {
            // Stopping the old punch leaves the scale mid-way, and the new punch overwrites it
            // from its first frame.
            StopCoroutine(bellyAnimationCoroutine);
        }
        
        Transform bellyTransform = null;
        if (bellyScoreText != null)
        {
            bellyTransform = bellyScoreText.transform;
        }
        else if (bellyScoreTextLegacy != null)
        {
            bellyTransform = bellyScoreTextLegacy.transform;
        }
        
        if (bellyTransform != null)
        {
            bellyAnimationCoroutine = StartCoroutine(PunchScale(bellyTransform));
        }
    }

    private System.Collections.IEnumerator PunchScale(Transform target)
    {
        // The punch always ends at Vector3.one, not at whatever scale the target had before it
        // started.
        Vector3 originalScale = Vector3.one;
        Vector3 punchScale = originalScale * animationScale;
        
        float elapsed = 0f;
        // Example: an animationDuration of 0.3 grows the scale toward 1.3 over 0.15 seconds, then
        // shrinks it back over the next 0.15. Vector3.Lerp clamps t at 1 when a frame overshoots
        // the half.
        float halfDuration = animationDuration / 2f;
        
        // Увеличение
        while (elapsed < halfDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / halfDuration;
            target.localScale = Vector3.Lerp(originalScale, punchScale, t);
            yield return null;
        }
        
        // Возврат
        elapsed = 0f;
        while (elapsed < halfDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / halfDuration;
            target.localScale = Vector3.Lerp(punchScale, originalScale, t);
            yield return null;
        }
        
        // Sets the exact end scale, which also covers a zero duration where both loops are
        // skipped.
        target.localScale = originalScale;
    }

    private void OnDestroy()
    {
        if (ScoreManager.Instance != null)
        {
            // Removing the listeners stops the manager's events from calling into this destroyed
            // component.
            ScoreManager.Instance.onScoreChanged.RemoveListener(UpdateScoreDisplay);
            ScoreManager.Instance.onScoreBanked.RemoveListener(OnScoreBanked);
            ScoreManager.Instance.onBellyScoreLost.RemoveListener(OnBellyScoreLost);
        }
    }
}
