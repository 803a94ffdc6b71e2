/*
 * Keeps two scores: a temporary belly score that grows as items are picked up, and a total that
 * grows only when the belly is banked. Banking moves the whole belly into the total, the player's
 * death wipes the belly, and damage removes part of it. Every change ends by raising
 * onScoreChanged with (total, belly). When a change also raises the banked or lost event, that
 * event fires first, so listeners can react to it before they redraw. Other scripts reach the
 * manager through the static Instance.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Менеджер очков игрока.
/// Управляет временными очками в живот и общим счётом.
/// </summary>
public class ScoreManager : MonoBehaviour
{
    public static ScoreManager Instance { get; private set; }
    
    [Header("Текущие очки")]
    [SerializeField] private int totalScore;
    [SerializeField] private int bellyScore;
    
    [Header("События")]
    [Tooltip("Вызывается при изменении очков: (total, belly)")]
    public UnityEvent<int, int> onScoreChanged;
    
    [Tooltip("Вызывается при банкинге очков: (bankedAmount)")]
    public UnityEvent<int> onScoreBanked;
    
    [Tooltip("Вызывается при потере очков из живота")]
    public UnityEvent<int> onBellyScoreLost;
    
    [Header("Ссылки")]
    [SerializeField] private PlayerController player;

    private void Awake()
    {
        // A second copy destroys its own object and returns before it can overwrite Instance, so
        // the first manager stays the shared one.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        if (player == null)
        {
            player = FindFirstObjectByType<PlayerController>();
        }
        
        if (player != null)
        {
            player.onDeath.AddListener(OnPlayerDeath);
        }
        else
        {
            Debug.LogWarning("ScoreManager: PlayerController не найден!");
        }
        
        // Инициализация UI
        onScoreChanged?.Invoke(totalScore, bellyScore);
    }

    /// <summary>
    /// Добавить временные очки (при подборе предметов).
    /// </summary>
    public void AddBellyScore(int amount)
    {
        // Zero or negative amounts are ignored and raise no event.
        if (amount <= 0) return;
        
        bellyScore += amount;
        Debug.Log($"[ScoreManager] +{amount} в живот. Belly: {bellyScore}, Total: {totalScore}");
        
        UpdateBellyScoreUI();
    }

    /// <summary>
    /// Забанковать temp очки в общий счёт (вход в победную зону).
    /// </summary>
    public void BankBellyScore()
    {
        if (bellyScore <= 0) return;
        
        // Example: with total 10 and belly 4, banked is 4, total becomes 14 and belly becomes 0.
        // onScoreBanked(4) fires before onScoreChanged(14, 0).
        int banked = bellyScore;
        totalScore += bellyScore;
        bellyScore = 0;
        
        Debug.Log($"[ScoreManager] БАНКИНГ! +{banked}. Total: {totalScore}");
        
        onScoreBanked?.Invoke(banked);
        onScoreChanged?.Invoke(totalScore, bellyScore);
    }

    /// <summary>
    /// Потерять все temp очки (смерть).
    /// </summary>
    public void LoseBellyScore()
    {
        // An empty belly returns early, so dying with nothing unbanked raises no events.
        if (bellyScore <= 0) return;
        
        int lost = bellyScore;
        bellyScore = 0;
        
        Debug.Log($"[ScoreManager] ПОТЕРЯ! -{lost}. Total: {totalScore}");
        
        onBellyScoreLost?.Invoke(lost);
        onScoreChanged?.Invoke(totalScore, bellyScore);
    }

    /// <summary>
    /// Потерять часть temp очков (при получении урона).
    /// </summary>
    public void RemoveBellyScore(int amount)
    {
        if (amount <= 0) return;
        
        // The loss is capped at what the belly holds. With belly 3 and amount 5, it removes 3 and
        // reports 3. With an empty belly, lost is 0 and the method returns without events.
        int lost = Mathf.Min(bellyScore, amount);
        if (lost <= 0) return;
        
        bellyScore -= lost;
        Debug.Log($"[ScoreManager] Жир потерян! -{lost}. Belly: {bellyScore}");
        
        onBellyScoreLost?.Invoke(lost);
        UpdateBellyScoreUI();
    }

    /// <summary>
    /// Hooked to the player's onDeath in Start, so dying drops all unbanked points and keeps the
    /// total.
    /// </summary>
    private void OnPlayerDeath()
    {
        LoseBellyScore();
    }

    private void UpdateBellyScoreUI()
    {
        onScoreChanged?.Invoke(totalScore, bellyScore);
    }

    // === Геттеры ===
    
    public int GetTotalScore() => totalScore;
    public int GetBellyScore() => bellyScore;
    /// <summary>
    /// Includes unbanked points, which the player can still lose.
    /// </summary>
    public int GetCombinedScore() => totalScore + bellyScore;
    public bool HasBellyScore() => bellyScore > 0;

    private void OnDestroy()
    {
        if (player != null)
        {
            player.onDeath.RemoveListener(OnPlayerDeath);
        }
    }
}
