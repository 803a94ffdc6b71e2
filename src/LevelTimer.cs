/*
 * Counts a level's time down from levelDuration, reporting the remaining time to onTimerUpdated
 * each running frame, firing onWarningStarted once remaining time falls to warningTime, and
 * onTimeExpired once it reaches zero. A single static Instance is kept, and a later copy destroys
 * its own GameObject in Awake. Start loads the full duration and starts the countdown when
 * autoStart is set; otherwise a caller must invoke StartTimer. Once warned, a tick sound repeats
 * every tickInterval seconds if a clip is assigned.
 */
using UnityEngine;
using UnityEngine.Events;

public class LevelTimer : MonoBehaviour
{
    public static LevelTimer Instance { get; private set; }
    
    [Header("Настройки")]
    [Tooltip("Время уровня в секундах (180 = 3 минуты)")]
    public float levelDuration = 180f;
    
    [Tooltip("Автоматически запускать таймер при старте")]
    public bool autoStart = true;
    
    [Header("Предупреждения")]
    [Tooltip("Время когда начинать предупреждать (секунд осталось)")]
    public float warningTime = 30f;
    
    [Tooltip("Интервал тиканья")]
    public float tickInterval = 1f;
    
    [Tooltip("Ставить игру на паузу при истечении времени")]
    public bool pauseOnExpire = false;
    
    [Tooltip("Звук тиканья при предупреждении")]
    public AudioClip tickSound;
    
    [Header("События")]
    [Tooltip("Вызывается каждый кадр с оставшимся временем")]
    public UnityEvent<float> onTimerUpdated;
    [Tooltip("Вызывается когда входим в зону предупреждения")]
    public UnityEvent onWarningStarted;
    [Tooltip("Вызывается когда время истекло")]
    public UnityEvent onTimeExpired;
    
    [Header("Состояние (для отладки)")]
    [SerializeField] private float currentTime;
    [SerializeField] private bool isRunning;
    [SerializeField] private bool hasWarned;
    [SerializeField] private bool hasExpired;
    
    /// <summary>
    /// Time.time of the last tick; because it starts at zero, the first tick after the warning
    /// plays at once.
    /// </summary>
    private float lastTickTime;
    private AudioSource audioSource;
    
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
    
    private void Start()
    {
        currentTime = levelDuration;
        
        if (tickSound != null)
        {
            // The audio source is only created when a clip exists, which is why Update checks both
            // before playing.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.clip = tickSound;
        }
        
        if (autoStart)
        {
            StartTimer();
        }
        
        // Sends the starting value even when autoStart is off, so displays show the full duration
        // before the countdown begins.
        onTimerUpdated?.Invoke(currentTime);
    }
    
    private void Update()
    {
        if (!isRunning || hasExpired) return;
        
        currentTime -= Time.deltaTime;
        // The last frame can overshoot, for example 0.01 left minus a 0.016 delta gives -0.006, so
        // listeners receive 0 instead.
        onTimerUpdated?.Invoke(Mathf.Max(0, currentTime));
        
        // Fires once per crossing; AddTime clears hasWarned when it lifts the time back above
        // warningTime, letting the warning fire again.
        if (!hasWarned && currentTime <= warningTime)
        {
            hasWarned = true;
            onWarningStarted?.Invoke();
            Debug.Log($"[LevelTimer] ПРЕДУПРЕЖДЕНИЕ! Осталось {currentTime:F0} секунд!");
        }
        
        if (hasWarned && tickSound != null && audioSource != null)
        {
            if (Time.time - lastTickTime >= tickInterval)
            {
                audioSource.Play();
                lastTickTime = Time.time;
            }
        }
        
        if (currentTime <= 0)
        {
            // Snapping to zero keeps the getters and formatted time from showing a negative value
            // after an overshoot.
            currentTime = 0;
            hasExpired = true;
            isRunning = false;
            
            if (pauseOnExpire)
            {
                Time.timeScale = 0f;
            }
            
            onTimeExpired?.Invoke();
            Debug.Log("[LevelTimer] ВРЕМЯ ВЫШЛО!");
        }
    }
    
    /// <summary>
    /// Запустить таймер
    /// </summary>
    public void StartTimer()
    {
        // Leaves currentTime as it is, so restarting after expiry without ResetTimer expires again
        // on the next frame.
        isRunning = true;
        hasExpired = false;
        Debug.Log($"[LevelTimer] Таймер запущен! {levelDuration} секунд.");
    }
    
    /// <summary>
    /// Остановить таймер
    /// </summary>
    public void PauseTimer()
    {
        isRunning = false;
    }
    
    /// <summary>
    /// Возобновить таймер
    /// </summary>
    public void ResumeTimer()
    {
        // An expired timer stays stopped here; StartTimer or ResetTimer must clear hasExpired
        // first.
        if (!hasExpired)
        {
            isRunning = true;
        }
    }
    
    /// <summary>
    /// Сбросить таймер
    /// </summary>
    public void ResetTimer()
    {
        currentTime = levelDuration;
        isRunning = false;
        hasWarned = false;
        hasExpired = false;
        onTimerUpdated?.Invoke(currentTime);
    }
    
    /// <summary>
    /// Добавить время (например, за собранную еду)
    /// </summary>
    public void AddTime(float seconds)
    {
        // Adding time after expiry raises currentTime, but Update stays idle until StartTimer is
        // called.
        currentTime += seconds;
        if (currentTime > warningTime)
        {
            hasWarned = false;
        }
        onTimerUpdated?.Invoke(currentTime);
        Debug.Log($"[LevelTimer] +{seconds} секунд! Теперь: {currentTime:F0}");
    }
    
    /// <summary>
    /// Получить оставшееся время
    /// </summary>
    public float GetTimeRemaining() => currentTime;
    
    /// <summary>
    /// Получить процент оставшегося времени (0-1)
    /// </summary>
    public float GetTimeRemainingNormalized() => Mathf.Clamp01(currentTime / levelDuration);
    
    /// <summary>
    /// Проверить запущен ли таймер
    /// </summary>
    public bool IsRunning() => isRunning;
    
    /// <summary>
    /// Проверить истекло ли время
    /// </summary>
    public bool HasExpired() => hasExpired;
    
    /// <summary>
    /// Проверить находимся ли в зоне предупреждения
    /// </summary>
    public bool IsWarning() => hasWarned && !hasExpired;
    
    /// <summary>
    /// Форматированное время (ММ:СС)
    /// </summary>
    public string GetFormattedTime()
    {
        // For 125.7 seconds, minutes is 2 and seconds is 5, giving 02:05.
        int minutes = Mathf.FloorToInt(currentTime / 60f);
        int seconds = Mathf.FloorToInt(currentTime % 60f);
        return $"{minutes:00}:{seconds:00}";
    }
}
