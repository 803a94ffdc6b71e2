/*
 * Shows the player's health as a row of heart images and redraws it whenever the player's
 * onHealthChanged event fires. Start finds the player if none is assigned, subscribes
 * UpdateHealthDisplay and draws once with the current values. OnDestroy removes that subscription.
 * Image index i stands for one point of health.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI компонент для отображения здоровья игрока в виде сердечек.
/// Прикрепляется к Canvas или объекту UI.
/// </summary>
public class HealthUI : MonoBehaviour
{
    [Header("Ссылки")]
    [SerializeField] private PlayerController player;
    
    [Header("UI Элементы")]
    [Tooltip("Массив Image компонентов для отображения сердец (от первого к последнему)")]
    [SerializeField] private Image[] heartImages;
    
    [Header("Спрайты")]
    [Tooltip("Спрайт полного сердца")]
    [SerializeField] private Sprite fullHeartSprite;
    
    [Tooltip("Спрайт пустого сердца")]
    [SerializeField] private Sprite emptyHeartSprite;
    
    [Header("Настройки")]
    [Tooltip("Скрывать пустые сердца вместо показа пустого спрайта")]
    public bool hideEmptyHearts = false;

    private void Start()
    {
        if (player == null)
        {
            // Runs only when no player is assigned in the Inspector, and takes the first
            // PlayerController found in the scene.
            player = FindFirstObjectByType<PlayerController>();
        }
        
        if (player != null)
        {
            // The listener receives (current, max), the same shape as UpdateHealthDisplay. The
            // direct call after it draws the hearts before any health change arrives.
            player.onHealthChanged.AddListener(UpdateHealthDisplay);
            // Первоначальное обновление
            UpdateHealthDisplay(player.GetCurrentHealth(), player.maxHealth);
        }
        else
        {
            Debug.LogWarning("HealthUI: PlayerController не найден!");
        }
    }

    /// <summary>
    /// Обновляет отображение сердечек.
    /// </summary>
    /// <param name="currentHealth">Текущее здоровье</param>
    /// <param name="maxHealth">Максимальное здоровье</param>
    private void UpdateHealthDisplay(int currentHealth, int maxHealth)
    {
        // Images past maxHealth are hidden, and health beyond the array length has no image to
        // show it. Example: max 5, current 3 and six images give full hearts 0-2, empty hearts 3-4
        // and a hidden heart 5. With hideEmptyHearts set, only hearts 0-2 stay visible.
        for (int i = 0; i < heartImages.Length; i++)
        {
            // Empty slots are skipped, so one missing reference does not stop the other hearts
            // from updating.
            if (heartImages[i] == null) continue;
            
            bool isHeartActive = i < maxHealth; // Сердце активно если индекс < maxHealth
            bool isHeartFull = i < currentHealth; // Сердце полное если индекс < currentHealth
            
            if (hideEmptyHearts)
            {
                // Скрываем все неактивные и пустые сердца
                heartImages[i].gameObject.SetActive(isHeartFull);
            }
            else
            {
                // Показываем сердце, меняем спрайт и наличие
                heartImages[i].gameObject.SetActive(isHeartActive);
                
                if (isHeartActive)
                {
                    // If the matching sprite is not assigned, the image keeps whatever sprite it
                    // had before.
                    if (isHeartFull && fullHeartSprite != null)
                    {
                        heartImages[i].sprite = fullHeartSprite;
                    }
                    else if (!isHeartFull && emptyHeartSprite != null)
                    {
                        heartImages[i].sprite = emptyHeartSprite;
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (player != null)
        {
            player.onHealthChanged.RemoveListener(UpdateHealthDisplay);
        }
    }
}
