using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

/// <summary>
/// GameManager управляет состоянием игры (Game Over, Level Complete).
/// Singleton паттерн для легкого доступа из любого скрипта.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a second GameManager destroys its whole GameObject, so keep it off objects
    /// holding other components you need.
    /// </summary>
    public static GameManager Instance { get; private set; }
    
    [Header("Ссылки")]
    [SerializeField] private PlayerController player;
    [SerializeField] private ThirdPersonCamera playerCamera;
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private GameObject levelCompletePanel;
    
    [Header("Главный HUD")]
    [Tooltip("Панель с очками/таймером/выносливостью (скрывается при Game Over)")]
    [SerializeField] private GameObject mainHUD;
    
    [Header("UI финального счёта")]
    [Tooltip("Текст для отображения финального счёта (TextMeshPro)")]
    [SerializeField] private TMPro.TextMeshProUGUI finalScoreText;
    [Tooltip("Текст финального счёта для экрана победы (может ссылаться на тот же объект)")]
    [SerializeField] private TMPro.TextMeshProUGUI finalScoreTextLevelComplete;
    
    [Header("Настройки")]
    [Tooltip("Задержка перед показом Game Over экрана")]
    public float gameOverDelay = 2.5f;
    [Tooltip("Задержка перед показом экрана завершения уровня")]
    public float levelCompleteDelay = 1f;
    
    private bool isGameOver = false;
    private bool isLevelComplete = false;
    
    private void Awake()
    {
        // Singleton
        if (Instance != null && Instance != this)
        {
            // Return keeps the duplicate from overwriting Instance before its destruction takes
            // effect at frame end.
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
    
    private void Start()
    {
        // Скрываем панели в начале
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(false);
        }
        
        if (levelCompletePanel != null)
        {
            levelCompletePanel.SetActive(false);
        }
        
        // Находим игрока если не назначен
        if (player == null)
        {
            player = FindFirstObjectByType<PlayerController>();
        }
        
        // Находим камеру если не назначена
        if (playerCamera == null)
        {
            playerCamera = FindFirstObjectByType<ThirdPersonCamera>();
        }
        
        // Подписываемся на событие смерти игрока
        if (player != null)
        {
            player.onDeath.AddListener(OnPlayerDeath);
        }
        else
        {
            Debug.LogWarning("GameManager: PlayerController не найден!");
        }
        
        // Подписываемся на событие истечения таймера
        if (LevelTimer.Instance != null)
        {
            // Timer may register its Instance later than this Start runs depending on script
            // order, hence the delayed retry below.
            LevelTimer.Instance.onTimeExpired.AddListener(OnLevelComplete);
        }
        else
        {
            StartCoroutine(WaitForLevelTimer());
        }
    }
    
    /// <summary>
    /// Single retry after 0.1 s; if the timer still has no Instance, level completion is never
    /// received.
    /// </summary>
    private System.Collections.IEnumerator WaitForLevelTimer()
    {
        yield return new WaitForSeconds(0.1f);
        if (LevelTimer.Instance != null)
        {
            LevelTimer.Instance.onTimeExpired.AddListener(OnLevelComplete);
        }
    }
    
    /// <summary>
    /// Вызывается когда игрок умирает
    /// </summary>
    private void OnPlayerDeath()
    {
        // Death can fire more than once; the flag keeps the game-over sequence from starting
        // twice.
        if (isGameOver) return;
        
        isGameOver = true;
        
        // Останавливаем таймер
        if (LevelTimer.Instance != null)
        {
            // Pausing stops the timer from later reaching zero and triggering level completion
            // after death.
            LevelTimer.Instance.PauseTimer();
        }
        
        // Переключаем камеру в сервисный режим
        if (playerCamera != null)
        {
            playerCamera.OnPlayerDeath();
        }
        
        // Показываем Game Over с задержкой
        StartCoroutine(GameOverRoutine());
    }

    
    private System.Collections.IEnumerator GameOverRoutine()
    {
        // Ждем пока падение завершится и покажем экран
        yield return new WaitForSeconds(gameOverDelay);
        
        // Скрываем главный HUD (очки, таймер, выносливость)
        if (mainHUD != null)
        {
            mainHUD.SetActive(false);
        }
        
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(true);
        }
        
        // Отображаем финальный счёт
        UpdateFinalScoreDisplay();
    }
    
    /// <summary>
    /// Вызывается когда уровень завершен (время вышло)
    /// </summary>
    private void OnLevelComplete()
    {
        // Death takes priority: once game over has started, timer expiry is ignored, and
        // completion runs only once.
        if (isGameOver || isLevelComplete) return;
        
        isLevelComplete = true;
        Debug.Log("[GameManager] Уровень завершён!");
        
        // Отправляем сигнал игроку
        if (player != null)
        {
            player.SetLevelComplete();
        }
        
        // Переключаем камеру в сервисный режим
        if (playerCamera != null)
        {
            // Same camera call as on death; the camera gets no separate completion hook.
            playerCamera.OnPlayerDeath();
        }
        
        // Показываем экран завершения с задержкой
        StartCoroutine(LevelCompleteRoutine());
    }
    
    /// <summary>
    /// Uses WaitForSeconds, which follows Time.timeScale; if the timer paused the game on expiry,
    /// this panel never appears.
    /// </summary>
    private System.Collections.IEnumerator LevelCompleteRoutine()
    {
        yield return new WaitForSeconds(levelCompleteDelay);
        
        // Скрываем главный HUD
        if (mainHUD != null)
        {
            mainHUD.SetActive(false);
        }
        
        if (levelCompletePanel != null)
        {
            levelCompletePanel.SetActive(true);
        }
        else if (gameOverPanel != null)
        {
            // Если нет отдельной панели завершения, используем Game Over
            gameOverPanel.SetActive(true);
        }
        
        // Отображаем финальный счёт
        UpdateFinalScoreDisplay();
    }
    
    /// <summary>
    /// Обновляет отображение финального счёта на экрана GAME OVER / LEVEL COMPLETE
    /// </summary>
    private void UpdateFinalScoreDisplay()
    {
        // Without a ScoreManager the score texts keep whatever they held.
        if (ScoreManager.Instance == null)
        {
            return;
        }
        
        int totalScore = ScoreManager.Instance.GetTotalScore();
        string scoreDisplay = $"Счёт: {totalScore}";
        
        // Both texts get the same string; if they reference one object it is simply written twice.
        ApplyFinalScoreText(finalScoreText, scoreDisplay);
        ApplyFinalScoreText(finalScoreTextLevelComplete, scoreDisplay);
        
        Debug.Log($"[GameManager] Финальный счёт: {totalScore}");
    }
    
    /// <summary>
    /// Обновляет поле TextMeshProUGUI значением если ссылка валидна
    /// </summary>
    private void ApplyFinalScoreText(TMPro.TextMeshProUGUI textMesh, string value)
    {
        if (textMesh != null)
        {
            textMesh.text = value;
        }
    }
    
    /// <summary>
    /// Перезапуск текущего уровня
    /// </summary>
    public void RestartLevel()
    {
        Debug.Log("[GameManager] RestartLevel вызван!");
        // Restores normal time in case the timer paused the game, since timeScale persists across
        // scene loads.
        Time.timeScale = 1f;
        isGameOver = false;
        isLevelComplete = false;
        
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
    
    /// <summary>
    /// Переход в главное меню
    /// </summary>
    public void LoadMainMenu()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu");
    }
    
    /// <summary>
    /// Выход в главное меню (альтернативное имя для кнопки)
    /// </summary>
    public void ExitToMainMenu()
    {
        LoadMainMenu();
    }
    
    /// <summary>
    /// Проверка был ли уже Game Over
    /// </summary>
    public bool IsGameOver()
    {
        return isGameOver;
    }
    
    /// <summary>
    /// Проверка был ли уже Level Complete
    /// </summary>
    public bool IsLevelComplete()
    {
        return isLevelComplete;
    }
    
    /// <summary>
    /// Unsubscribes so the player and timer do not call into a destroyed manager.
    /// </summary>
    private void OnDestroy()
    {
        if (player != null)
        {
            player.onDeath.RemoveListener(OnPlayerDeath);
        }
        
        if (LevelTimer.Instance != null)
        {
            LevelTimer.Instance.onTimeExpired.RemoveListener(OnLevelComplete);
        }
    }
}
