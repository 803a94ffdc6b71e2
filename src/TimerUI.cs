/*
 * Shows the level countdown as MM:SS in a TextMeshPro text, a legacy Text, or both, and colors
 * those and an optional clock icon by the time remaining. LevelTimer.Instance pushes the time
 * through onTimerUpdated, and the handlers are subscribed in Start, or once after a short wait if
 * the instance is not there yet. UpdateTimerColor sets the warning and critical flags, and Update
 * turns those flags into pulsing or shaking relative to the transform captured in Start.
 * OnTimeExpired forces 00:00 in the critical color and resets the animation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// Визуальный таймер на экране
// Управляется LevelTimer
public class TimerUI : MonoBehaviour
{
    [Header("Ссылки на UI")]
    [Tooltip("TextMeshPro текст для таймера")]
    [SerializeField] private TextMeshProUGUI timerText;
    [Tooltip("Альтернатива: обычный UI Text")]
    [SerializeField] private Text timerTextLegacy;
    [Tooltip("Иконка часов (опционально)")]
    [SerializeField] private Image clockIcon;
    
    [Header("Цвета")]
    [Tooltip("Обычный цвет таймера")]
    public Color normalColor = Color.white;
    [Tooltip("Цвет при предупреждении (мало времени)")]
    public Color warningColor = new Color(1f, 0.8f, 0.2f);
    [Tooltip("Цвет когда время почти вышло")]
    public Color criticalColor = new Color(1f, 0.3f, 0.3f);
    [Tooltip("Порог предупреждения (секунды)")]
    public float warningThreshold = 60f;
    [Tooltip("Критический порог (секунды)")]
    public float criticalThreshold = 15f;
    
    [Header("Анимация")]
    [Tooltip("Пульсировать при критическом времени")]
    public bool pulseOnCritical = true;
    [Tooltip("Скорость пульсации")]
    public float pulseSpeed = 2f;
    [Tooltip("Масштаб пульсации")]
    public float pulseScale = 1.08f;
    [Tooltip("Трясти при критическом времени")]
    public bool shakeOnCritical = false;
    [Tooltip("Сила тряски")]
    public float shakeIntensity = 1f;
    
    /// <summary>
    /// Every pulse and shake is applied relative to these values, and the transform is restored
    /// from them.
    /// </summary>
    private Vector3 originalPosition;
    private Vector3 originalScale;
    /// <summary>
    /// UpdateTimerColor writes these flags, and Update reads them each frame to pick an animation.
    /// </summary>
    private bool isWarning = false;
    private bool isCritical = false;
    
    void Start()
    {
        // Сохраняем исходное состояние UI
        originalPosition = transform.localPosition;
        originalScale = transform.localScale;
        
        // Подписываемся на события LevelTimer
        if (LevelTimer.Instance != null)
        {
            LevelTimer.Instance.onTimerUpdated.AddListener(UpdateTimerDisplay);
            LevelTimer.Instance.onWarningStarted.AddListener(OnWarningStarted);
            LevelTimer.Instance.onTimeExpired.AddListener(OnTimeExpired);
            
            // Устанавливаем начальное значение
            UpdateTimerDisplay(LevelTimer.Instance.GetTimeRemaining());
        }
        else
        {
            Debug.LogWarning("TimerUI: LevelTimer.Instance не найден! Подождите инициализации.");
            // Пробуем подписаться позже
            StartCoroutine(WaitForLevelTimer());
        }
        
        // Устанавливаем начальный цвет
        SetTextColor(normalColor);
    }
    
    /// <summary>
    /// The coroutine retries only once, 0.1 s later; if the instance is still null, no handlers are
    /// subscribed and the display is left as it was.
    /// </summary>
    System.Collections.IEnumerator WaitForLevelTimer()
    {
        // Ждём пока LevelTimer инициализируется
        yield return new WaitForSeconds(0.1f);
        
        if (LevelTimer.Instance != null)
        {
            LevelTimer.Instance.onTimerUpdated.AddListener(UpdateTimerDisplay);
            LevelTimer.Instance.onWarningStarted.AddListener(OnWarningStarted);
            LevelTimer.Instance.onTimeExpired.AddListener(OnTimeExpired);
            
            UpdateTimerDisplay(LevelTimer.Instance.GetTimeRemaining());
        }
    }
    
    void Update()
    {
        // Пульсация при критическом времени
        if (isCritical)
        {
            if (pulseOnCritical)
            {
                // PingPong runs between 0 and pulseScale − 1, so with a scale of 1.08 the text
                // scale swings between 1.00 and 1.08.
                float scale = 1f + Mathf.PingPong(Time.time * pulseSpeed, pulseScale - 1f);
                transform.localScale = originalScale * scale;
            }
            
            if (shakeOnCritical)
            {
                // A new random offset is drawn every frame, up to shakeIntensity local units on x
                // and y.
                Vector3 shakeOffset = new Vector3(
                    Random.Range(-shakeIntensity, shakeIntensity),
                    Random.Range(-shakeIntensity, shakeIntensity),
                    0f
                );
                transform.localPosition = originalPosition + shakeOffset;
            }
        }
        else if (isWarning && pulseOnCritical)
        {
            // Мягкая пульсация при предупреждении
            float scale = 1f + Mathf.PingPong(Time.time * pulseSpeed * 0.5f, (pulseScale - 1f) * 0.3f);
            transform.localScale = originalScale * scale;
        }
        else
        {
            // Возвращаем в исходное состояние
            transform.localScale = originalScale;
            transform.localPosition = originalPosition;
        }
    }
    
    /// <summary>
    /// Обновляет отображение таймера
    /// </summary>
    private void UpdateTimerDisplay(float timeRemaining)
    {
        // Обновляем текст
        string timeString = FormatTime(timeRemaining);
        
        if (timerText != null)
        {
            timerText.text = timeString;
        }
        
        if (timerTextLegacy != null)
        {
            timerTextLegacy.text = timeString;
        }
        
        // Обновляем цвет в зависимости от оставшегося времени
        UpdateTimerColor(timeRemaining);
    }
    
    /// <summary>
    /// Обновляет цвет таймера в зависимости от времени
    /// </summary>
    private void UpdateTimerColor(float timeRemaining)
    {
        Color targetColor;
        
        // With thresholds of 60 and 15, 75 s shows normal, 45 s warning and 10 s critical; exactly
        // 15 counts as critical because of <=. The critical case also sets isWarning.
        if (timeRemaining <= criticalThreshold)
        {
            targetColor = criticalColor;
            if (!isCritical)
            {
                isCritical = true;
                isWarning = true;
            }
        }
        else if (timeRemaining <= warningThreshold)
        {
            targetColor = warningColor;
            // Rising from critical back into the warning band clears the critical flag, so Update
            // switches to the soft pulse.
            isCritical = false;
            if (!isWarning)
            {
                isWarning = true;
            }
        }
        else
        {
            targetColor = normalColor;
            isWarning = false;
            isCritical = false;
        }
        
        SetTextColor(targetColor);
    }
    
    /// <summary>
    /// Устанавливает цвет текста
    /// </summary>
    private void SetTextColor(Color color)
    {
        if (timerText != null)
        {
            timerText.color = color;
        }
        
        if (timerTextLegacy != null)
        {
            timerTextLegacy.color = color;
        }
        
        if (clockIcon != null)
        {
            clockIcon.color = color;
        }
    }
    
    /// <summary>
    /// Форматирует время в строку MM:SS
    /// </summary>
    private string FormatTime(float seconds)
    {
        // Negative time clamps to zero. For example, 125.7 gives 2 minutes and 5 seconds, which
        // prints "02:05", and 0.4 prints "00:00"; more than 99 minutes prints more digits.
        seconds = Mathf.Max(0f, seconds);
        int minutes = Mathf.FloorToInt(seconds / 60f);
        int secs = Mathf.FloorToInt(seconds % 60f);
        
        return string.Format("{0:00}:{1:00}", minutes, secs);
    }
    
    /// <summary>
    /// Вызывается при начале предупреждения
    /// </summary>
    private void OnWarningStarted()
    {
        // The handler only logs; the warning visuals come from UpdateTimerColor.
        Debug.Log("[TimerUI] Предупреждение активировано!");
    }
    
    /// <summary>
    /// Вызывается когда время вышло
    /// </summary>
    private void OnTimeExpired()
    {
        Debug.Log("[TimerUI] Время вышло!");
        
        // Показываем 00:00
        if (timerText != null)
        {
            timerText.text = "00:00";
        }
        
        if (timerTextLegacy != null)
        {
            timerTextLegacy.text = "00:00";
        }
        
        SetTextColor(criticalColor);
        
        // Останавливаем анимации
        isCritical = false;
        isWarning = false;
        transform.localScale = originalScale;
        transform.localPosition = originalPosition;
    }
    
    /// <summary>
    /// Отписываемся от событий при уничтожении
    /// </summary>
    void OnDestroy()
    {
        // The handlers are removed only if LevelTimer still exists; if it was destroyed first,
        // there is nothing to remove.
        if (LevelTimer.Instance != null)
        {
            LevelTimer.Instance.onTimerUpdated.RemoveListener(UpdateTimerDisplay);
            LevelTimer.Instance.onWarningStarted.RemoveListener(OnWarningStarted);
            LevelTimer.Instance.onTimeExpired.RemoveListener(OnTimeExpired);
        }
    }
}
