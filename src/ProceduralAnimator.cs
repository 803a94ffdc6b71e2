using UnityEngine;

/// <summary>
/// Универсальный аниматор для процедурных анимаций: Squash & Stretch, кач из стороны в сторону и т.д.
/// Прикрепляется к спрайту или родительскому объекту.
/// </summary>
public class ProceduralAnimator : MonoBehaviour
{
    [Header("Настройки Squash & Stretch")]
    [Tooltip("Сила эффекта (0 = выкл, 1 = максимум)")]
    [Range(0f, 1f)]
    public float intensity = 0.8f;
    
    [Tooltip("Скорость возврата к нормальной форме")]
    public float returnSpeed = 8f;
    
    [Header("Прыжок")]
    public float jumpSquash = 0.5f;
    public float jumpStretch = 1.5f;
    
    [Header("Приземление")]
    public float landSquash = 0.4f;
    
    [Header("Падение")]
    public float fallStretch = 1.4f;
    
    [Header("Рывок")]
    public float dashStretch = 1.6f;
    public float dashSquash = 0.5f;
    
    [Header("Еда")]
    public float eatBobSpeed = 8f;
    public float eatBobAmount = 0.15f;
    public float eatPulse = 0.15f;
    
    private Vector3 baseScale;
    private Vector3 targetScale;
    private Vector3 currentScale;
    private Vector3 basePosition;
    private float eatTimer;

    private void Start()
    {
        // The methods below scale and offset from these captured values, so they rely on Start
        // having run first.
        baseScale = transform.localScale;
        basePosition = transform.localPosition;
        currentScale = baseScale;
        targetScale = baseScale;
    }

    /// <summary>
    /// LateUpdate runs after every Update, so a pose set by an animation call this frame is eased
    /// the same frame. Each frame closes returnSpeed*deltaTime of the remaining gap. At 8 and 60
    /// fps that is about 13%, and Lerp clamps the factor at 1.
    /// </summary>
    private void LateUpdate()
    {
        // Плавное возвращение к базовой форме
        currentScale = Vector3.Lerp(currentScale, targetScale, returnSpeed * Time.deltaTime);
        transform.localScale = currentScale;
    }

    /// <summary>
    /// Анимация прыжка: присед + растяжение вверх.
    /// </summary>
    public void AnimateJumpStart()
    {
        // Присед перед прыжком (мгновенный)
        float squashY = Mathf.Lerp(1f, jumpSquash, intensity);
        // X and Z take the reciprocal so the shape widens as it flattens. With jumpSquash 0.5 and
        // intensity 0.8, Y is 0.6 and X is 1.8. jumpSquash must be nonzero.
        float squashX = Mathf.Lerp(1f, 1f / jumpSquash, intensity);
        // currentScale is set directly so the squash appears instantly, and the base target lets
        // LateUpdate ease it back.
        currentScale = new Vector3(baseScale.x * squashX, baseScale.y * squashY, baseScale.z * squashX);
        targetScale = baseScale;
    }

    /// <summary>
    /// Растяжение в воздухе во время прыжка.
    /// </summary>
    public void AnimateJumpAir()
    {
        float stretchY = Mathf.Lerp(1f, jumpStretch, intensity);
        float stretchX = Mathf.Lerp(1f, 1f / jumpStretch, intensity);
        // Only the target changes, so the stretch grows in smoothly instead of snapping.
        targetScale = new Vector3(baseScale.x * stretchX, baseScale.y * stretchY, baseScale.z * stretchX);
    }

    /// <summary>
    /// Вытянутая форма при падении.
    /// </summary>
    public void AnimateFall(float fallSpeed)
    {
        // The sign is ignored and 15 or more gives the full effect. A fallSpeed of -7.5 gives 0.5,
        // which weighs 0.4 at intensity 0.8.
        float normalizedSpeed = Mathf.Clamp01(Mathf.Abs(fallSpeed) / 15f);
        float stretchY = Mathf.Lerp(1f, fallStretch, intensity * normalizedSpeed);
        float stretchX = Mathf.Lerp(1f, 1f / fallStretch, intensity * normalizedSpeed);
        targetScale = new Vector3(baseScale.x * stretchX, baseScale.y * stretchY, baseScale.z * stretchX);
    }

    /// <summary>
    /// Приземление (squash) с отскоком.
    /// </summary>
    public void AnimateLand(float impactSpeed)
    {
        float normalizedSpeed = Mathf.Clamp01(Mathf.Abs(impactSpeed) / 15f);
        float squashY = Mathf.Lerp(1f, landSquash, intensity * normalizedSpeed);
        float squashX = Mathf.Lerp(1f, 1f / landSquash, intensity * normalizedSpeed);
        currentScale = new Vector3(baseScale.x * squashX, baseScale.y * squashY, baseScale.z * squashX);
        targetScale = baseScale;
    }

    /// <summary>
    /// Анимация рывка.
    /// </summary>
    public void AnimateDash(Vector3 direction)
    {
        // Растяжение вдоль направления рывка
        float stretch = Mathf.Lerp(1f, dashStretch, intensity);
        float squash = Mathf.Lerp(1f, dashSquash, intensity);
        // Each local axis is stretched by its share of the direction and squashed otherwise.
        Vector3 localDirection = transform.InverseTransformDirection(direction).normalized;
        currentScale = new Vector3(
            baseScale.x * Mathf.Lerp(squash, stretch, Mathf.Abs(localDirection.x)),
            baseScale.y * Mathf.Lerp(squash, stretch, Mathf.Abs(localDirection.y)),
            baseScale.z * Mathf.Lerp(squash, stretch, Mathf.Abs(localDirection.z))
        );
        // The target equals the pose, so the stretch holds until AnimateDashEnd.
        targetScale = currentScale;
    }

    /// <summary>
    /// Сброс анимации после рывка.
    /// </summary>
    public void AnimateDashEnd()
    {
        targetScale = baseScale;
    }

    /// <summary>
    /// Анимация поедания (кач + пульсация).
    /// </summary>
    public void AnimateEating()
    {
        // The phase advances per call, so this must be called every frame while eating. It keeps
        // growing until AnimateEatEnd zeroes it.
        eatTimer += Time.deltaTime * eatBobSpeed;
        
        // Кач: уменьшение roundness + сдвиг вниз
        float roundnessReduction = Mathf.Sin(eatTimer) * eatPulse * intensity;
        targetScale = new Vector3(
            baseScale.x * (1f + roundnessReduction),
            baseScale.y * (1f - roundnessReduction * 0.5f),
            baseScale.z * (1f + roundnessReduction)
        );
        
        // Покачивание вниз-вверх
        float bobOffset = (Mathf.Sin(eatTimer) * 0.5f + 0.5f) * eatBobAmount * intensity;
        transform.localPosition = basePosition + new Vector3(0, -bobOffset, 0);
    }

    /// <summary>
    /// Сброс анимации еды.
    /// </summary>
    public void AnimateEatEnd()
    {
        targetScale = baseScale;
        transform.localPosition = basePosition;
        eatTimer = 0f;
    }

    /// <summary>
    /// Возврат к базовой форме (idle).
    /// </summary>
    public void ResetToIdle()
    {
        targetScale = baseScale;
        transform.localPosition = basePosition;
    }

    /// <summary>
    /// Обновить базовый масштаб (при изменении сытости).
    /// </summary>
    public void UpdateBaseScale(Vector3 newScale)
    {
        // Only the base changes. Current and target scale keep their values until the next
        // animation call.
        baseScale = newScale;
    }

    /// <summary>
    /// Анимация урон (судорога).
    /// </summary>
    public void AnimateDamage()
    {
        // Быстрое дергание
        float shakeAmount = intensity * 0.3f;
        // At intensity 0.8 each axis jitters by up to ±24%, while Y is squashed by a fixed 16%.
        float shakeX = Random.Range(-shakeAmount, shakeAmount);
        float shakeZ = Random.Range(-shakeAmount, shakeAmount);
        currentScale = new Vector3(
            baseScale.x * (1f + shakeX),
            baseScale.y * (1f - intensity * 0.2f),
            baseScale.z * (1f + shakeZ)
        );
        targetScale = baseScale;
    }
}
