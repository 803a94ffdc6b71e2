/*
 * Points the player at a target transform on screen. When the target's projection falls outside
 * the screen or behind the camera, an arrow is placed on a padded screen edge and rotated toward
 * the target. When the target is visible, an icon is placed on its screen point instead. While
 * hideWhenNoScore is set and ScoreManager reports no belly score or is missing, both images stay
 * hidden. The arrow sprite cycles through its frames on its own timer.
 */
using UnityEngine;
using UnityEngine.UI;

// Компонент стрелки-указателя на объект
// Показывает направление к MainChest (Bank) когда объект за пределами экрана
public class Waypoint : MonoBehaviour
{
    [Header("Ссылки")]
    [Tooltip("Объект, на который нужно указывать (BankZone/Сундук)")]
    public Transform target;
    [Tooltip("UI Image со стрелкой")]
    public Image arrowImage;
    [Tooltip("UI Image с иконкой сундука (опционально, показывается когда сундук на экране)")]
    public Image iconImage;
    
    [Header("Анимация")]
    [Tooltip("Спрайты для анимации стрелки (из спрайт-листа). Заполни массив спрайтами")]
    public Sprite[] arrowAnimationFrames;
    [Tooltip("Скорость анимации (кадров в секунду)")]
    public float animationSpeed = 10f;
    [Tooltip("Включить автоматическую анимацию")]
    public bool enableAnimation = true;
    
    [Header("Настройки")]
    [Tooltip("На каком расстоянии от края экрана будет стрелка")]
    public float screenBorderPadding = 50f;
    [Tooltip("Проверять наличие очков и скрывать стрелку если их нет")]
    public bool hideWhenNoScore = true;
    
    private Camera mainCamera;
    private RectTransform arrowRectTransform;
    private RectTransform iconRectTransform;
    /// <summary>
    /// animationTimer only grows, and the frame index is recomputed from it every frame.
    /// </summary>
    private float animationTimer = 0f;
    private int currentFrameIndex = 0;

    void Start()
    {
        mainCamera = Camera.main;
        
        // Получаем RectTransform у Image
        if (arrowImage)
        {
            arrowRectTransform = arrowImage.GetComponent<RectTransform>();
            // Both images start hidden, and Update decides each frame which one to show.
            arrowImage.gameObject.SetActive(false);
        }
        
        if (iconImage)
        {
            iconRectTransform = iconImage.GetComponent<RectTransform>();
            iconImage.gameObject.SetActive(false);
        }
        
        if (target == null)
        {
            Debug.LogError("[Waypoint] Target не назначен!");
        }
        
        // Проверяем спрайты анимации
        if (enableAnimation)
        {
            if (arrowAnimationFrames == null || arrowAnimationFrames.Length == 0)
            {
                Debug.LogWarning("[Waypoint] Анимация включена, но спрайты не загружены!");
            }
        }
    }

    void Update()
    {
        // mainCamera is cached once in Start, so without a main camera at that point, or without a
        // target, nothing is ever shown.
        if (target == null || mainCamera == null) return;

        // Анимация (всегда работает, даже без очков)
        if (enableAnimation && arrowAnimationFrames != null && arrowAnimationFrames.Length > 0)
        {
            // The animation advances before the score check, so it keeps running while the images
            // are hidden.
            UpdateAnimation();
        }

        // Проверяем наличие монет
        if (hideWhenNoScore && (ScoreManager.Instance == null || ScoreManager.Instance.GetBellyScore() <= 0))
        {
            if (arrowImage && arrowImage.gameObject.activeSelf)
                arrowImage.gameObject.SetActive(false);
                
            if (iconImage && iconImage.gameObject.activeSelf)
                iconImage.gameObject.SetActive(false);
                
            return;
        }

        // Получаем экранную позицию цели
        Vector3 targetScreenPos = mainCamera.WorldToScreenPoint(target.position);

        // Проверяем, на экране ли цель
        bool isOffScreen = targetScreenPos.x < 0 ||
                          targetScreenPos.x > Screen.width ||
                          targetScreenPos.y < 0 ||
                          targetScreenPos.y > Screen.height ||
                          targetScreenPos.z < 0;

        Debug.Log($"[Waypoint] Target World: {target.position}, Screen: ({targetScreenPos.x:F0}, {targetScreenPos.y:F0}, {targetScreenPos.z:F2}), OffScreen: {isOffScreen}");

        if (isOffScreen)
        {
            // Цель за пределами экрана - показываем СТРЕЛКУ
            if (iconImage)
                iconImage.gameObject.SetActive(false);

            if (arrowImage)
                arrowImage.gameObject.SetActive(true);

            UpdateArrowPosition(targetScreenPos);
        }
        else
        {
            // Цель на экране - показываем ИКОНКУ
            if (arrowImage)
                arrowImage.gameObject.SetActive(false);

            if (iconImage)
            {
                iconImage.gameObject.SetActive(true);
                // The icon is moved straight to the target's screen pixel position.
                iconRectTransform.position = targetScreenPos;
            }
        }
    }

    // Обновление анимации спрайтов
    private void UpdateAnimation()
    {
        animationTimer += Time.deltaTime;
        float frameTime = 1f / animationSpeed;

        // At 10 frames per second each frame lasts 0.1 s, so a timer of 0.35 s gives index 3,
        // wrapped by the number of frames.
        currentFrameIndex = (int)(animationTimer / frameTime) % arrowAnimationFrames.Length;

        if (arrowImage != null)
        {
            arrowImage.sprite = arrowAnimationFrames[currentFrameIndex];
        }
    }

    // Позиция стрелки на краю экрана с поворотом в сторону цели
    private void UpdateArrowPosition(Vector3 targetScreenPos)
    {
        // Направление от центра экрана к цели
        Vector3 screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        Vector3 direction = targetScreenPos - screenCenter;

        // Если цель позади камеры, инвертируем
        if (targetScreenPos.z < 0)
        {
            // Behind the camera the projected point is mirrored, so the direction is flipped to
            // point toward the side where the target actually is.
            direction = -direction;
        }

        // Нормализуем направление
        Vector3 normalizedDirection = direction.normalized;

        // Вычисляем угол для поворота стрелки (-90 градусов потому что UI Image смотрит вверх)
        float targetAngle = Mathf.Atan2(normalizedDirection.y, normalizedDirection.x) * Mathf.Rad2Deg - 90f;

        // Поворачиваем стрелку в сторону цели
        arrowRectTransform.localEulerAngles = new Vector3(0, 0, targetAngle);

        // Расстояние до краев экрана
        float maxX = Screen.width / 2f - screenBorderPadding;
        float maxY = Screen.height / 2f - screenBorderPadding;

        // Вычисляем позицию стрелки на краю
        Vector3 arrowPosition = screenCenter;

        // The code first intersects the top or bottom edge and falls back to a side edge if that
        // lands too far out. For direction (1,1) the result is (490, 490) from center, or (1450,
        // 1030). For (1, 0.1) it gets 4900 > 910, so it uses (910, 91), or (1870, 631).
        if (Mathf.Abs(normalizedDirection.x) > 0.01f && Mathf.Abs(normalizedDirection.y) > 0.01f)
        {
            float slope = normalizedDirection.y / normalizedDirection.x;
            float boundsY = maxY * Mathf.Sign(normalizedDirection.y);
            float boundsX = boundsY / slope;

            if (Mathf.Abs(boundsX) <= maxX)
            {
                arrowPosition.x = screenCenter.x + boundsX;
                arrowPosition.y = screenCenter.y + boundsY;
            }
            else
            {
                boundsX = maxX * Mathf.Sign(normalizedDirection.x);
                boundsY = boundsX * slope;

                arrowPosition.x = screenCenter.x + boundsX;
                arrowPosition.y = screenCenter.y + boundsY;
            }
        }
        else if (Mathf.Abs(normalizedDirection.x) > 0.01f)
        {
            // Near-axis directions skip the slope division and go straight to the middle of the
            // matching edge.
            arrowPosition.x = screenCenter.x + (maxX * Mathf.Sign(normalizedDirection.x));
            arrowPosition.y = screenCenter.y;
        }
        else if (Mathf.Abs(normalizedDirection.y) > 0.01f)
        {
            arrowPosition.x = screenCenter.x;
            arrowPosition.y = screenCenter.y + (maxY * Mathf.Sign(normalizedDirection.y));
        }

        // A zero direction matches no branch, so the arrow stays at the screen center.
        arrowRectTransform.position = arrowPosition;
    }
}
