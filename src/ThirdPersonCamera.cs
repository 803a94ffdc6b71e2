/*
 * Orbits a third-person camera around a target at the fixed distance and pivot height measured in
 * Start from the camera's scene placement. LateUpdate runs normal mode, with smoothed look input
 * from the Gameplay action map, until OnPlayerDeath switches to death mode, which ignores input
 * and eases out to a set distance and pitch while slowly turning. Enabling the component locks and
 * hides the cursor, and disabling it or death frees the cursor.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ThirdPersonCamera : MonoBehaviour
{
    [Header("Цель")]
    public Transform target;

    [Header("Настройки Вращения")]
    public float sensitivity = 0.5f;
    /// <summary>
    /// Pitch limits in degrees: X is the lowest pitch and Y the highest.
    /// </summary>
    public Vector2 verticalLimits = new Vector2(-20, 85);

    [Header("Сглаживание")]
    public float rotationSmoothTime = 0.12f;

    [Header("Смерть")]
    public float deathZoomOutDistance = 12f; 
    public float deathZoomSpeed = 3f;
    public float deathPitchAngle = 45f;

    private Vector3 rotationSmoothVelocity;
    private Vector3 currentRotation;
    private float yaw;
    private float pitch;
    /// <summary>
    /// Measured once in Start and kept for normal mode.
    /// </summary>
    private float distanceFromTarget;
    private Vector3 pivotOffset;
    
    // Новая система ввода
    private GameControls controls;
    
    // Состояние
    private bool isDeathMode = false;
    private float currentDeathDistance;
    private float targetDeathPitch;

    private void Awake()
    {
        // Created in Awake because OnEnable runs right after it and enables its map.
        controls = new GameControls();
    }

    private void OnEnable()
    {
        controls.Gameplay.Enable();
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void OnDisable()
    {
        controls.Gameplay.Disable();
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void Start()
    {
        if (target == null) return;

        Vector3 angles = transform.eulerAngles;
        pitch = angles.x;
        yaw = angles.y;
        // eulerAngles gives 0 to 360, so a pitch of 350 becomes -10 and the clamp with a negative
        // lower limit works.
        if (pitch > 180) pitch -= 360;
        
        currentRotation = new Vector3(pitch, yaw);
        distanceFromTarget = Vector3.Distance(transform.position, target.position);
        
        // The pivot is the point the camera looks at from its start distance; only its height
        // above the target is kept, so the camera orbits a point straight above the target.
        Vector3 desiredPivotWorldPos = transform.position + transform.forward * distanceFromTarget;
        pivotOffset = desiredPivotWorldPos - target.position;
        pivotOffset = new Vector3(0, pivotOffset.y, 0);
    }
    
    public void OnPlayerDeath()
    {
        isDeathMode = true;
        // Сохраняем текущую дистанцию как начальную для анимации
        currentDeathDistance = distanceFromTarget;
        targetDeathPitch = deathPitchAngle;
        
        // Возвращаем курсор мыши, чтобы мертвый игрок мог нажать Retry
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void LateUpdate()
    {
        if (target == null) return;

        if (isDeathMode)
        {
            UpdateDeathCamera();
            return;
        }

        UpdateNormalCamera();
    }

    private void UpdateNormalCamera()
    {
        Vector2 lookInput = controls.Gameplay.Look.ReadValue<Vector2>();
        
        // Look input is applied per frame without Time.deltaTime; yaw is not wrapped, so smoothing
        // never crosses a 360 jump.
        yaw += lookInput.x * sensitivity;
        pitch -= lookInput.y * sensitivity;
        pitch = Mathf.Clamp(pitch, verticalLimits.x, verticalLimits.y);

        Vector3 targetRotation = new Vector3(pitch, yaw);
        currentRotation = Vector3.SmoothDamp(currentRotation, targetRotation, ref rotationSmoothVelocity, rotationSmoothTime);
        
        transform.eulerAngles = currentRotation;

        Vector3 currentPivotPos = target.position + pivotOffset;
        // The camera sits behind the pivot along its own forward, so it always faces the pivot
        // from the same distance.
        transform.position = currentPivotPos - transform.forward * distanceFromTarget;
    }
    
    private void UpdateDeathCamera()
    {
        // Плавный отъезд назад
        currentDeathDistance = Mathf.Lerp(currentDeathDistance, deathZoomOutDistance, deathZoomSpeed * Time.deltaTime);

        // Плавный наклон камеры вверх/вниз (Mouse look OFF). По умолчанию камера смотрит на труп под углом сверху вниз.
        pitch = Mathf.Lerp(pitch, targetDeathPitch, deathZoomSpeed * Time.deltaTime);
        
        // Turns 10 degrees per second around the body.
        yaw += Time.deltaTime * 10f; // Слабое "дрейфование" на месте смерти
        
        currentRotation = new Vector3(pitch, yaw, 0);
        transform.eulerAngles = currentRotation;

        Vector3 currentPivotPos = target.position + pivotOffset;
        transform.position = currentPivotPos - transform.forward * currentDeathDistance;
        
        // Выглядит красивее, если камера точно держит фокус на персонаже, даже если он мертв!
        transform.LookAt(currentPivotPos); 
    }
}
