/*
 * Shows the player's stamina as a 0–1 bar on a Slider, a filled Image, or both, and tints it from
 * red through yellow to green. Start subscribes UpdateStaminaDisplay to the player's
 * onStaminaChanged event, and that handler stores a target value. Update then eases the drawn
 * value toward that target. Update also fades a CanvasGroup out once the bar has stayed full for
 * hideDelay, blinks the fill while the bar is empty, and can keep the bar above the player facing
 * the camera. Awake presets a full bar, and Start replaces that with the player's real stamina.
 */
using UnityEngine;
using UnityEngine.UI;

// Отображение выносливости над головой персонажа
public class StaminaUI : MonoBehaviour
{
    [Header("Ссылки")]
    [Tooltip("Ссылка на игрока")]
    [SerializeField] private PlayerController player;
    /// <summary>
    /// The slider and the fill image are each optional, and every display method null-checks and
    /// drives both, so either or both can be assigned.
    /// </summary>
    [Tooltip("Slider для отображения выносливости")]
    [SerializeField] private Slider staminaSlider;
    [Tooltip("Image для заливки (Fill) - альтернатива слайдеру")]
    [SerializeField] private Image staminaFill;
    
    [Header("Режим отображения")]
    [Tooltip("Следовать за игроком (World Space)")]
    public bool followPlayer = false;
    [Tooltip("Отступ над головой игрока")]
    public Vector3 followOffset = new Vector3(0, 2.5f, 0);
    
    [Header("Авто-скрытие")]
    [Tooltip("Скрывать когда выносливость полная")]
    public bool hideWhenFull = true;
    [Tooltip("Задержка перед скрытием (секунды)")]
    public float hideDelay = 1.5f;
    
    [Header("Визуализация")]
    [Tooltip("Цвет при полной выносливости")]
    public Color fullColor = new Color(0.2f, 0.8f, 0.2f); // Зеленый
    [Tooltip("Цвет при низкой выносливости")]
    public Color lowColor = new Color(1f, 0.8f, 0.2f); // Желтый
    [Tooltip("Цвет при пустой выносливости")]
    public Color emptyColor = new Color(1f, 0.3f, 0.3f); // Красный
    [Tooltip("Порог низкой выносливости (0-1)")]
    public float lowThreshold = 0.3f;
    
    [Header("Анимация")]
    [Tooltip("Плавное изменение значения")]
    public bool smoothTransition = true;
    [Tooltip("Скорость плавного изменения")]
    public float smoothSpeed = 5f;
    [Tooltip("Мигать при пустой выносливости")]
    public bool blinkWhenEmpty = true;
    [Tooltip("Скорость мигания")]
    public float blinkSpeed = 4f;
    
    // Нормализованные значения (0-1)
    private float targetValue = 1f;
    private float currentValue = 1f;
    
    /// <summary>
    /// hideTimer counts continuous time at full, and isHidden keeps Update from starting a new fade
    /// coroutine every frame.
    /// </summary>
    private float hideTimer;
    private bool isHidden;
    private CanvasGroup canvasGroup;
    private Camera mainCamera;
    
    /// <summary>
    /// Presets a full bar with a 0–1 slider range before any Start or event runs, because every
    /// value this component writes is normalized.
    /// </summary>
    void Awake()
    {
        // Инициализируем значения сразу при создании
        targetValue = 1f;
        currentValue = 1f;
        
        if (staminaSlider != null)
        {
            staminaSlider.minValue = 0f;
            staminaSlider.maxValue = 1f;
            staminaSlider.value = 1f;
        }
        
        if (staminaFill != null)
        {
            staminaFill.fillAmount = 1f;
        }
    }
    
    void Start()
    {
        // Находим игрока если не назначен
        if (player == null)
        {
            player = FindFirstObjectByType<PlayerController>();
        }
        
        if (player != null)
        {
            // Подписываемся на событие изменения выносливости
            // Событие уже вызывает с нормализованными значениями (0-1)
            player.onStaminaChanged.AddListener(UpdateStaminaDisplay);
            
            // Сразу обновляем начальное значение
            float current = player.GetCurrentStamina();
            float max = player.GetMaxStamina();
            // A current of 40 with a max of 100 gives 0.4 for both fields, so the bar starts at
            // 0.4 without animating down from full; a non-positive current or max starts it full.
            if (max > 0 && current > 0)
            {
                targetValue = current / max;
                currentValue = targetValue;
            }
            else
            {
                targetValue = 1f;
                currentValue = 1f;
            }
        }
        else
        {
            Debug.LogWarning("StaminaUI: PlayerController не найден!");
            targetValue = 1f;
            currentValue = 1f;
        }
        
        // Получаем или создаем CanvasGroup для анимации
        canvasGroup = GetComponent<CanvasGroup>();
        // The CanvasGroup is only added when auto-hide needs it; with no group the fade block in
        // Update is skipped.
        if (canvasGroup == null && hideWhenFull)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        
        mainCamera = Camera.main;
        
        // Принудительно обновляем сразу
        ForceUpdateDisplay();
    }
    
    /// <summary>
    /// Принудительно обновляет отображение
    /// </summary>
    private void ForceUpdateDisplay()
    {
        if (staminaSlider != null)
        {
            staminaSlider.minValue = 0f;
            staminaSlider.maxValue = 1f;
            staminaSlider.value = currentValue;
        }
        
        if (staminaFill != null)
        {
            staminaFill.fillAmount = currentValue;
        }
        
        UpdateColor(currentValue);
    }
    
    void Update()
    {
        // Следуем за игроком
        if (followPlayer && player != null)
        {
            transform.position = player.transform.position + followOffset;
            
            // Поворачиваем к камере
            if (mainCamera != null)
            {
                // Looking at a point one camera-forward step ahead makes the object share the
                // camera's facing, keeping it parallel to the view plane.
                transform.LookAt(transform.position + mainCamera.transform.forward);
            }
        }
        
        // Плавное изменение значения
        if (smoothTransition && Mathf.Abs(currentValue - targetValue) > 0.001f)
        {
            // smoothSpeed is in normalized units per second: at 5 an empty-to-full change takes
            // 0.2 s, which is about 0.083 per frame at 60 fps.
            currentValue = Mathf.MoveTowards(currentValue, targetValue, smoothSpeed * Time.deltaTime);
            SetDisplayValue(currentValue);
            UpdateColor(currentValue);
        }
        
        // Авто-скрытие
        if (hideWhenFull && canvasGroup != null)
        {
            // The bar counts as full from 0.99; any frame below that resets the timer and fades
            // the bar back in.
            if (currentValue >= 0.99f)
            {
                hideTimer += Time.deltaTime;
                if (hideTimer >= hideDelay && !isHidden)
                {
                    // The flag flips at once while the 0.3 s fade runs on in its coroutine.
                    StartCoroutine(FadeCanvasGroup(0f));
                    isHidden = true;
                }
            }
            else
            {
                hideTimer = 0f;
                if (isHidden)
                {
                    StartCoroutine(FadeCanvasGroup(1f));
                    isHidden = false;
                }
            }
        }
        
        // Мигание при пустой выносливости
        if (blinkWhenEmpty && currentValue < 0.01f)
        {
            // PingPong sweeps 0..1, and at speed 4 one full cycle takes 0.5 s. Lerp maps that
            // sweep to an alpha of 0.3..1 so the fill never vanishes. Only staminaFill blinks, not
            // the slider's fill.
            float alpha = Mathf.PingPong(Time.time * blinkSpeed, 1f);
            if (staminaFill != null)
            {
                Color c = emptyColor;
                c.a = Mathf.Lerp(0.3f, 1f, alpha);
                staminaFill.color = c;
            }
        }
    }
    
    /// <summary>
    /// Обновляет отображение выносливости (вызывается через событие)
    /// </summary>
    private void UpdateStaminaDisplay(float current, float max)
    {
        // Normalizes the raw pair here, so 25 of 50 gives 0.5 and a max of 0 or less gives an
        // empty bar; with smoothing on, only the target changes and Update animates toward it.
        targetValue = max > 0 ? current / max : 0f;
        
        if (!smoothTransition)
        {
            currentValue = targetValue;
            SetDisplayValue(currentValue);
            UpdateColor(currentValue);
        }
    }
    
    /// <summary>
    /// Устанавливает отображаемое значение
    /// </summary>
    private void SetDisplayValue(float normalizedValue)
    {
        if (staminaSlider != null)
        {
            // Устанавливаем нормализованные значения
            staminaSlider.minValue = 0f;
            staminaSlider.maxValue = 1f;
            staminaSlider.value = normalizedValue;
        }
        
        if (staminaFill != null)
        {
            staminaFill.fillAmount = normalizedValue;
        }
    }
    
    /// <summary>
    /// Обновляет цвет заливки в зависимости от уровня выносливости
    /// </summary>
    private void UpdateColor(float normalizedValue)
    {
        Color targetColor;
        
        // With lowThreshold 0.3, a value of 0.15 gives t = 0.5, halfway from empty to low, and
        // 0.65 gives (0.65 − 0.3) / 0.7 = 0.5, halfway from low to full.
        if (normalizedValue < 0.01f)
        {
            targetColor = emptyColor;
        }
        else if (normalizedValue < lowThreshold)
        {
            // От красного до желтого
            float t = normalizedValue / lowThreshold;
            targetColor = Color.Lerp(emptyColor, lowColor, t);
        }
        else
        {
            // От желтого до зеленого
            float t = (normalizedValue - lowThreshold) / (1f - lowThreshold);
            targetColor = Color.Lerp(lowColor, fullColor, t);
        }
        
        if (staminaFill != null)
        {
            staminaFill.color = targetColor;
        }
        
        // Также меняем цвет fill в Slider
        if (staminaSlider != null && staminaSlider.fillRect != null)
        {
            Image fillImage = staminaSlider.fillRect.GetComponent<Image>();
            if (fillImage != null)
            {
                fillImage.color = targetColor;
            }
        }
    }
    
    /// <summary>
    /// Плавное появление/исчезновение
    /// </summary>
    private System.Collections.IEnumerator FadeCanvasGroup(float targetAlpha)
    {
        // The fade starts from the current alpha, so a reversal partway through continues from
        // where the previous fade left off. Lerp clamps past 1, and the final assignment sets the
        // exact target.
        float startAlpha = canvasGroup.alpha;
        float elapsed = 0f;
        float duration = 0.3f;
        
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, elapsed / duration);
            yield return null;
        }
        
        canvasGroup.alpha = targetAlpha;
    }
    
    void OnDestroy()
    {
        // Отписываемся от события
        if (player != null)
        {
            // Removing the listener stops the player's event from calling into this destroyed
            // component.
            player.onStaminaChanged.RemoveListener(UpdateStaminaDisplay);
        }
    }
}
