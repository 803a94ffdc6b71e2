/*
 * Drives a Rigidbody player from the Gameplay input actions: camera-relative movement, jumping
 * with coyote time and input buffering, stamina-limited dashes, hold-to-eat food, damage, and
 * death. Update regenerates stamina, retries buffered jump and dash presses, polls eating and
 * feeds both animators. FixedUpdate writes the horizontal velocity and then adds corner and wall
 * adjustments. Dashes and knockback last only because they make MoveLogic skip its velocity write
 * for a short time. A single saturation value in 0..1, raised by eating and zeroed by the fat
 * shield or ResetSaturation, sets scale, mass, collider size and speed together. A startup
 * coroutine holds back animation until the scale has been held for half a second.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Rigidbody and AudioSource are added automatically. The Collider is fetched with GetComponent,
/// and only a capsule, box or sphere collider is resized with saturation; any other type keeps its
/// size.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(AudioSource))]
public class PlayerController : MonoBehaviour
{
    [Header("Базовые параметры")]
    public float baseSpeed = 8f;
    public float dashForce = 15f;
    public float maxStamina = 100f;
    public float staminaRegenRate = 15f;
    public float dashCost = 30f;
    public LayerMask groundLayer;
    
    [Header("Прыжок")]
    public float jumpForce = 7f;
    public float groundCheckDistance = 1.1f;
    
    [Header("Game Feel")]
    [Tooltip("Время после схода с платформы, когда ещё можно прыгнуть")]
    public float coyoteTime = 0.15f;
    [Tooltip("Время буферизации нажатия прыжка")]
    public float jumpBufferTime = 0.12f;
    [Tooltip("Время буферизации нажатия рывка")]
    public float dashBufferTime = 0.1f;
    [Tooltip("Множитель обрезки прыжка при отпускании кнопки")]
    public float jumpCutMultiplier = 0.4f;
    [Tooltip("Слой препятствий для Corner Sliding")]
    public LayerMask obstacleLayer;
    [Tooltip("Дистанция проверки углов для скольжения")]
    public float cornerCheckDistance = 0.5f;
    [Tooltip("Сила смещения при скольжении по углам")]
    public float cornerSlideForce = 3f;
    
    [Header("Система веса")]
    [Range(0f, 1f)] public float saturation;
    public float maxScaleMultiplier = 1.5f;
    public float minSpeedMultiplier = 0.3f;
    public float massMultiplier = 5f;
    
    [Header("Здоровье")]
    public int maxHealth = 3;
    [Tooltip("Длительность неуязвимости после урона")]
    public float invincibilityDuration = 1.5f;
    [Tooltip("Сила отталкивания при получении урона")]
    public float knockbackForce = 10f;
    
    /// <summary>
    /// At or above this saturation a hit costs no health. Instead saturation drops to 0, the body
    /// shrinks at once and the speed boost starts.
    /// </summary>
    [Tooltip("Порог насыщения для жирового щита (0-1)")]
    public float fatShieldThreshold = 0.5f;
    [Tooltip("Множитель скорости после сброса жира")]
    public float fatShieldSpeedBoost = 1.5f;
    [Tooltip("Длительность бонуса скорости")]
    public float fatShieldBoostDuration = 1f;
    [Tooltip("Какой процент очков из 'живота' теряется при получении урона (0.0 - 1.0)")]
    [Range(0f, 1f)]
    public float fatShieldScoreLossPercent = 0.5f;
    
    [Header("Анимация")]
    public Animator animator;
    public ProceduralAnimator proceduralAnimator;
    
    [Tooltip("Перетащи сюда AudioSource, который играет музыку уровня")]
    [SerializeField] private AudioSource _audioSource;
    [Space(5)]
    [SerializeField] private AudioSource _levelMusic;
    [Space(5)]
    [SerializeField] private AudioClip[] _audioRun;
    [Space(5)]
    [SerializeField] private AudioClip _audioEat;
    [Space(5)]
    [SerializeField] private AudioClip _audioJump;
    [Space(5)]
    [SerializeField] private AudioClip _audioDash;
    [Space(5)]
    [SerializeField] private AudioClip _audioTakeDamage;
    [Space(5)]
    [SerializeField] private AudioClip _audioDeath;
    [Space(5)]
    [SerializeField] private AudioClip _audioRabbitGrowth;
    [Range(0f, 1f)]
    public float musicVolume = 0.3f;
    [Range(0f, 1f)]
    public float runVolume = 0.3f;
    [Range(0f, 1f)]
    public float eatVolume = 0.8f;
    [Range(0f, 1f)]
    public float jumpVolume = 0.5f;
    [Range(0f, 1f)]
    public float dashVolume = 0.6f;
    [Range(0f, 1f)]
    public float damageVolume = 1f;
    [Range(0f, 1f)]
    public float deathVolume = 1f;
    [Range(0f, 1f)]
    public float rabbitGrowthVolume = 0.85f;
    
    [Header("UI Взаимодействия")]
    [Tooltip("Ссылка на UI Image с Fill Method = Radial 360")]
    public Image eatIndicatorUI; 

    private Rigidbody rb;
    private GameControls controls;
    private Collider playerCollider;
    private Transform cameraTransform;
    
    private Vector3 initialColliderSize;
    private Vector3 initialColliderCenter;
    private float initialColliderRadius;
    private float initialColliderHeight;
    private float currentStamina;
    private bool isDashing;
    /// <summary>
    /// Time.time until which MoveLogic leaves the velocity alone after a hit; ApplyKnockback sets
    /// it 0.2 s ahead.
    /// </summary>
    private float knockbackEndTime;
    private bool isEating;
    /// <summary>
    /// Together with lastVerticalVelocity, holds the previous frame's grounded state and vertical
    /// speed. UpdateAnimations uses them to detect a landing and to pass the impact speed to
    /// AnimateLand.
    /// </summary>
    private bool wasGrounded = true;
    private float lastVerticalVelocity;

    private int currentHealth;
    private bool isDead;
    private bool isInvincible;
    private Renderer[] playerRenderers;
    
    /// <summary>
    /// Last Time.time at which UpdateCoyoteTime counted the player as grounded; a jump stays
    /// possible until coyoteTime after it.
    /// </summary>
    private float lastGroundedTime;
    // Без нажатия в буфере: ноль считался бы свежим нажатием в начале игры (Time.time < буфера).
    private float lastJumpPressTime = float.NegativeInfinity;
    private float lastDashPressTime = float.NegativeInfinity;
    /// <summary>
    /// Set by ExecuteJump and cleared only by UpdateCoyoteTime once the player is grounded past the
    /// coyote window, so one ground contact yields at most one jump.
    /// </summary>
    private bool hasJumped;
    /// <summary>
    /// True from a jump until the button is released, so only the first release after a jump can
    /// cut its height.
    /// </summary>
    private bool isJumpHeld;
    /// <summary>
    /// Sampled at the dash press. Buffered retries reuse it, so a dash fired a few frames later
    /// still goes where the stick pointed at the press.
    /// </summary>
    private Vector3 bufferedDashDirection;
    
    // Кэшированные хэши для Animator (оптимизация)
    private static readonly int AnimSpeed = Animator.StringToHash("Speed");
    private static readonly int AnimIsGrounded = Animator.StringToHash("IsGrounded");
    private static readonly int AnimIsJumping = Animator.StringToHash("IsJumping");
    private static readonly int AnimIsDashing = Animator.StringToHash("IsDashing");
    private static readonly int AnimIsEating = Animator.StringToHash("IsEating");
    private static readonly int AnimDieTrigger = Animator.StringToHash("Die");
    
    /// <summary>
    /// Invoked with the player's position when a dash starts and when a piece of food is finished.
    /// </summary>
    public UnityEvent<Vector3> onNoise;
    public UnityEvent onDamage;
    public UnityEvent onDeath;

    public UnityEvent<int, int> onHealthChanged;
    public UnityEvent<float, float> onStaminaChanged;
    private EdibleObject currentFoodTarget;
    private float eatTimer;
    /// <summary>
    /// Stays false until StabilizeAtStart has run for 0.5 s; UpdateAnimations does nothing before
    /// then.
    /// </summary>
    private bool isReadyToAnimate = false;
    /// <summary>
    /// Handle of the running SmoothScaleUpdate. AddSaturation and UpdatePhysicalStats keep it so
    /// they can stop the tween before writing the scale themselves.
    /// </summary>
    private Coroutine scaleCoroutine;

    private void Awake()
    {
        // Created here because OnEnable, which runs right after Awake, enables its Gameplay map.
        controls = new GameControls();
        
        controls.Gameplay.Dash.performed += ctx => OnDashInput();
        controls.Gameplay.Jump.performed += ctx => OnJumpInput();
        controls.Gameplay.Jump.canceled += ctx => OnJumpRelease();
        // Only starts the eating clip when a food target exists and the player is grounded. The
        // eating state itself comes from HandleInteractionInput polling the same action each
        // frame.
        controls.Gameplay.Interact.performed += ctx => {
            if (currentFoodTarget != null && IsGrounded()) ChangeAudio(_audioEat);
        };
        // Pauses only when the eating sound is the current clip, so a release during any other
        // clip leaves that clip playing.
        controls.Gameplay.Interact.canceled += ctx => {
            if (_audioSource.clip == _audioEat) _audioSource.Pause();
        };
    }

    private void OnEnable() => controls.Gameplay.Enable();
    private void OnDisable() => controls.Gameplay.Disable();

    /// <summary>
    /// Запускает корутину для стабилизации трансформаций в начале
    /// </summary>
    private IEnumerator StabilizeAtStart()
    {
        isReadyToAnimate = false;
        
        // Можно подождать пару кадров
        float timer = 0;
        // For 0.5 s of frames the scale is recomputed from saturation and pushed to the
        // ProceduralAnimator as its base. For example, saturation 0.4 with the default 1.5
        // multiplier gives scale 1.2.
        while (timer < 0.5f)
        {
            timer += Time.deltaTime;
            
            // Принудительно выставляем правильный масштаб
            float currentScale = Mathf.Lerp(1f, maxScaleMultiplier, saturation);
            transform.localScale = Vector3.one * currentScale;
            
            if (proceduralAnimator != null)
            {
                proceduralAnimator.UpdateBaseScale(transform.localScale);
            }
            
            yield return null;
        }
        
        // Resetting the landing trackers keeps the first animated frame from reading values left
        // over from before stabilization and firing a landing animation.
        isReadyToAnimate = true;
        lastVerticalVelocity = 0f;
        wasGrounded = true;
    }
    
    private void Start()
    {
        // rb and playerCollider are fetched first because SaveInitialColliderSize,
        // UpdatePhysicalStats and IsGrounded all rely on them.
        rb = GetComponent<Rigidbody>();
        playerCollider = GetComponent<Collider>();
        currentStamina = maxStamina;
        
        // Must run before the first UpdateColliderSize, because every resize multiplies these
        // stored sizes, not the current ones. Resizing from the current size would compound: 0.5
        // becomes 0.625 and then 0.78 over two calls at multiplier 1.25.
        SaveInitialColliderSize();

        if (Camera.main != null)
            cameraTransform = Camera.main.transform;
        else
            Debug.LogError("Не найдена MainCamera!");

        if (animator == null)
            animator = GetComponentInChildren<Animator>();
        if (proceduralAnimator == null)
            proceduralAnimator = GetComponentInChildren<ProceduralAnimator>();
        
        currentHealth = maxHealth;
        playerRenderers = GetComponentsInChildren<Renderer>();
        // Sends the starting values, e.g. (3, 3), so listeners show full health.
        onHealthChanged?.Invoke(currentHealth, maxHealth);
        
        // Applies the serialized starting saturation to scale, mass and collider at once, without
        // the tween.
        UpdatePhysicalStats();
        
        if (_levelMusic != null)
        {
            _levelMusic.volume = musicVolume;
            _levelMusic.loop = true;
            if (!_levelMusic.isPlaying)
                _levelMusic.Play();
        }
        
        // Скрываем UI по умолчанию
        if (eatIndicatorUI != null) eatIndicatorUI.gameObject.SetActive(false);
        
        // Запускаем корутину для стабилизации масштабов
        StartCoroutine(StabilizeAtStart());
    }

    /// <summary>
    /// Воспроизводит звук с рандомным pitch для естественности
    /// </summary>
    private void PlaySound(AudioClip clip, float volume)
    {
        if (clip == null || _audioSource == null) return;
        
        // Pitch belongs to the whole AudioSource. The random 0.9–1.1 value therefore also applies
        // to a clip started later through ChangeAudio, until another PlaySound call changes it.
        _audioSource.pitch = Random.Range(0.9f, 1.1f);
        _audioSource.PlayOneShot(clip, volume);
    }

    private void SaveInitialColliderSize()
    {
        // Only the fields that match the collider's type are filled; the others stay at zero and
        // are never read for that type.
        if (playerCollider is CapsuleCollider capsule)
        {
            initialColliderRadius = capsule.radius;
            initialColliderHeight = capsule.height;
            initialColliderCenter = capsule.center;
        }
        else if (playerCollider is BoxCollider box)
        {
            initialColliderSize = box.size;
            initialColliderCenter = box.center;
        }
        else if (playerCollider is SphereCollider sphere)
        {
            initialColliderRadius = sphere.radius;
            initialColliderCenter = sphere.center;
        }
    }

    private void UpdateColliderSize(float scaleMultiplier)
    {
        // Scales local size and center from the stored originals. For example, a capsule with
        // radius 0.5, height 2 and center (0,1,0) becomes 0.6, 2.4 and (0,1.2,0) at multiplier
        // 1.2.
        if (playerCollider is CapsuleCollider capsule)
        {
            capsule.radius = initialColliderRadius * scaleMultiplier;
            capsule.height = initialColliderHeight * scaleMultiplier;
            capsule.center = initialColliderCenter * scaleMultiplier;
        }
        else if (playerCollider is BoxCollider box)
        {
            box.size = initialColliderSize * scaleMultiplier;
            box.center = initialColliderCenter * scaleMultiplier;
        }
        else if (playerCollider is SphereCollider sphere)
        {
            sphere.radius = initialColliderRadius * scaleMultiplier;
            sphere.center = initialColliderCenter * scaleMultiplier;
        }
    }

    private void Update()
    {
        // Once dead, nothing per-frame runs: stamina, the buffers, eating and animations all stop.
        if (isDead) return;

        // Stamina regenerates only outside a dash. MoveTowards caps it at maxStamina; at 15 per
        // second it climbs from 70 back to 100 in 2 s.
        if (!isDashing)
        {
            float prevStamina = currentStamina;
            currentStamina = Mathf.MoveTowards(currentStamina, maxStamina, staminaRegenRate * Time.deltaTime);
            
            // At full stamina the value does not change, so listeners are not called every frame.
            if (Mathf.Abs(currentStamina - prevStamina) > 0.01f)
            {
                onStaminaChanged?.Invoke(currentStamina, maxStamina);
            }
        }
        
        // Coyote state is refreshed before the jump buffer so a jump retried this frame sees the
        // newest grounded time. HandleInteractionInput runs before UpdateAnimations so isEating is
        // current when the animators read it.
        UpdateCoyoteTime();
        ProcessJumpBuffer();
        ProcessDashBuffer();
        HandleInteractionInput();
        UpdateAnimations();
    }

    private void FixedUpdate()
    {
        if (isDead) return; 
        // While eating, the movement code is skipped entirely and the Rigidbody is left to gravity
        // and the zero velocity set by StartEating.
        if (isEating) return;

        // MoveLogic writes the whole velocity first. The corner push and the wall damping then
        // adjust that freshly written value within the same physics step.
        MoveLogic();
        ApplyCornerSliding();
        ApplyWallSlide();
    }

    /// <summary>
    /// Обновляет состояние аниматора на основе текущего состояния игрока
    /// </summary>
    private void UpdateAnimations()
    {
        // Пока идёт стабилизация масштаба, анимации не проигрываются
        if (!isReadyToAnimate) return;
        
        bool isGrounded = IsGrounded();
        
        Vector2 moveInput = controls.Gameplay.Move.ReadValue<Vector2>();
        float currentMoveSpeed = moveInput.magnitude;
        
        // Because of the 0.1 threshold, tiny upward speeds count as falling: an airborne y of 0.05
        // sets isFalling.
        bool isJumping = !isGrounded && rb.linearVelocity.y > 0.1f;
        bool isFalling = !isGrounded && rb.linearVelocity.y <= 0.1f;
        
        // Обновляем Animator параметры с кэшированными хэшами (быстрее чем string)
        if (animator != null)
        {
            // Speed is the stick magnitude in 0..1, not the body's velocity, so a half-tilted
            // stick sends 0.5 even when the player is heavy and slow. It is forced to 0 in the
            // air, while dashing and while eating.
            float animSpeedValue = (isJumping || isFalling || isDashing || isEating) ? 0f : currentMoveSpeed;
            
            animator.SetFloat(AnimSpeed, animSpeedValue);
            animator.SetBool(AnimIsGrounded, isGrounded);
            animator.SetBool(AnimIsJumping, isJumping);
            animator.SetBool(AnimIsDashing, isDashing);
            animator.SetBool(AnimIsEating, isEating);
        }
        
        // --- PROCEDURAL ANIMATOR ---
        if (proceduralAnimator == null) return;

        // 1. Приземление (логика остается, так как это физическое событие)
        if (isGrounded && !wasGrounded)
        {
            proceduralAnimator.AnimateLand(lastVerticalVelocity);
        }
        wasGrounded = isGrounded;
        lastVerticalVelocity = rb.linearVelocity.y;

        // 2. Иерархия состояний (Приоритетный порядок)
        
        // Если едим — это самое важное, перекрывает всё
        if (isEating)
        {
            proceduralAnimator.AnimateEating();
            return;
        }

        // Если в рывке
        if (isDashing)
        {
            // Звук рывка уже запущен нажатием: перезапускаем только если его сменил другой
            if (_audioSource.clip != _audioDash) ChangeAudio(_audioDash);
            return;
        }

        // Если в воздухе
        if (!isGrounded)
        {
            // Uses the same 0.1 m/s split as isJumping above.
            if (rb.linearVelocity.y > 0.1f)
            {
                proceduralAnimator.AnimateJumpAir();
            }
            else
            {
                proceduralAnimator.AnimateFall(rb.linearVelocity.y);
            }
            return; // Важно: return, чтобы бег не перебил анимацию падения
        }
        // Reached only when grounded and neither eating nor dashing, including while running.
        proceduralAnimator.ResetToIdle();
    }

    /// <summary>
    /// Restarts the clip from its start and leaves loop untouched. A clip set here therefore loops
    /// if StartEating turned looping on and StopEating has not yet turned it off.
    /// </summary>
    private void ChangeAudio(AudioClip audioClip)
    {
        _audioSource.clip = audioClip;
        _audioSource.Play();
    }
    
    private void MoveLogic()
    {
        // While dashing or knocked back, this method leaves velocity alone so the impulse is not
        // overwritten.
        if (isDashing || Time.time < knockbackEndTime) return;

        Vector2 input = controls.Gameplay.Move.ReadValue<Vector2>();
        Vector3 moveDir = Vector3.zero;

        // Input below 0.1 leaves moveDir at zero, so the horizontal velocity becomes zero and the
        // player stops.
        if (input.magnitude >= 0.1f)
        {
            Vector3 camForward = cameraTransform.forward;
            Vector3 camRight = cameraTransform.right;
            camForward.y = 0; camRight.y = 0;
            camForward.Normalize(); camRight.Normalize();

            // Normalizing gives full speed for any tilt past the dead zone: a stick at (0.3, 0)
            // still moves at the full currentSpeed.
            moveDir = (camForward * input.y + camRight * input.x).normalized;
        }

        // Плавное замедление при возрастании массы
        float currentSpeed = Mathf.Lerp(baseSpeed, baseSpeed * minSpeedMultiplier, saturation);
        
        // Линейное перемещение
        Vector3 targetVelocity = moveDir * currentSpeed;
        // Keeps the vertical speed from gravity, jumps and knockback, so only horizontal motion is
        // set here.
        targetVelocity.y = rb.linearVelocity.y;
        // The whole horizontal velocity is overwritten every physics step; dash and knockback
        // impulses last only because this method is skipped while they run.
        rb.linearVelocity = targetVelocity;

        // Поворот в направлении движения
        if (moveDir.magnitude > 0.1f)
        {
            Quaternion targetRot = Quaternion.LookRotation(moveDir);
            // At the default 50 Hz physics rate the factor is 15 * 0.02 = 0.3, so each step closes
            // 30% of the remaining turn.
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, 15f * Time.fixedDeltaTime);
        }
    }
    private void UpdateCoyoteTime()
    {
        // Just after a jump the ground ray still hits for a few frames: hasJumped is kept through
        // the coyote window, so those frames cannot grant a second jump.
        if (IsGrounded() && !(hasJumped && Time.time - lastGroundedTime <= coyoteTime))
        {
            hasJumped = false;
            lastGroundedTime = Time.time;
        }
    }

    /// <summary>
    /// For example, walking off a ledge last grounded at 2.00 allows a press at 2.12 but rejects
    /// one at 2.20. A rejected press is still retried by the buffer for jumpBufferTime.
    /// </summary>
    private bool CanJumpWithCoyote()
    {
        if (hasJumped) return false;
        return (Time.time - lastGroundedTime) <= coyoteTime;
    }
    private void OnJumpInput()
    {
        lastJumpPressTime = Time.time;
        TryExecuteJump();
    }
    
    private void OnDashInput()
    {
        lastDashPressTime = Time.time;
        ChangeAudio(_audioDash);
        
        // Сохраняем направление рывка в момент нажатия буфера
        bufferedDashDirection = GetDashDirection();
        
        TryExecuteDash();
    }
    
    private void ProcessJumpBuffer()
    {
        // Retries every frame for jumpBufferTime after the press. A press 0.1 s before touching
        // down therefore jumps on the landing frame, and a successful jump clears the press time.
        if ((Time.time - lastJumpPressTime) <= jumpBufferTime)
        {
            TryExecuteJump();
        }
    }
    
    private void ProcessDashBuffer()
    {
        if ((Time.time - lastDashPressTime) <= dashBufferTime)
        {
            TryExecuteDash();
        }
    }
    
    private void OnJumpRelease()
    {
        // A release while rising at 6 m/s leaves 6 * 0.4 = 2.4 m/s. Releases while falling change
        // nothing.
        if (isJumpHeld && rb.linearVelocity.y > 0)
        {
            Vector3 velocity = rb.linearVelocity;
            velocity.y *= jumpCutMultiplier;
            rb.linearVelocity = velocity;
        }
        isJumpHeld = false;
    }
    
    private void TryExecuteJump()
    {
        // Блокируем при активном действии (рывок или поедание)
        if (CanJumpWithCoyote() && !isEating && !isDashing)
        {
            ChangeAudio(_audioJump);
            ExecuteJump();
            // Clearing the press time stops ProcessJumpBuffer from firing the same press again on
            // later frames.
            lastJumpPressTime = float.NegativeInfinity;
        }
    }
    
    private void ExecuteJump()
    {
        hasJumped = true;
        isJumpHeld = true;
        
        Vector3 velocity = rb.linearVelocity;
        // Zeroing vertical speed first makes each jump start from rest vertically, even when
        // falling during coyote time.
        velocity.y = 0;
        rb.linearVelocity = velocity;
        
        // Запускаем анимацию прыжка
        if (proceduralAnimator != null)
        {
            proceduralAnimator.AnimateJumpStart();
        }
        
        // An impulse changes velocity by jumpForce / mass. With the defaults that is 7 m/s at mass
        // 1 but about 2.33 m/s at mass 3 (saturation 0.5), so a heavier player jumps lower.
        rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
    }

    private bool IsGrounded()
    {
        // The ray starts at the pivot and runs down half the world-space bounds height plus 0.1.
        // With a pivot at the collider's center it reaches 0.1 below the bottom, and it lengthens
        // as the scale grows.
        float extentsY = playerCollider.bounds.extents.y;
        return Physics.Raycast(transform.position, Vector3.down, extentsY + 0.1f, groundLayer);
    }

    private Vector3 GetDashDirection()
    {
        Vector2 input = controls.Gameplay.Move.ReadValue<Vector2>();
        if (input.magnitude > 0.1f)
        {
            Vector3 camForward = cameraTransform.forward;
            Vector3 camRight = cameraTransform.right;
            camForward.y = 0; camRight.y = 0;
            camForward.Normalize(); camRight.Normalize();
            return (camForward * input.y + camRight * input.x).normalized;
        }
        // With no stick input the dash goes along the current facing.
        return transform.forward;
    }

    private void TryExecuteDash()
    {
        // Блокируем при активном действии (прыжок или поедание) или если нет выносливости
        if (currentStamina >= dashCost && !isEating && !isDashing)
        {
            // Uses the direction stored at the press, not the stick's current direction.
            StartCoroutine(DashRoutine(bufferedDashDirection));
            lastDashPressTime = float.NegativeInfinity;
        }
    }

    private IEnumerator DashRoutine(Vector3 direction)
    {
        // For 0.2 s isDashing pauses stamina regeneration, blocks jumps and further dashes, and
        // makes MoveLogic skip its write so the impulse carries the body.
        isDashing = true;
        currentStamina -= dashCost;
        onStaminaChanged?.Invoke(currentStamina, maxStamina);

        // Запускаем процедурную анимацию рывка
        if (proceduralAnimator != null)
        {
            proceduralAnimator.AnimateDash(direction);
        }

        // The velocity change is dashForce / mass, e.g. 15 m/s at mass 1, added on top of the
        // current velocity.
        rb.AddForce(direction * dashForce, ForceMode.Impulse);
        onNoise.Invoke(transform.position);

        yield return new WaitForSeconds(0.2f);
        
        // Останавливаем анимацию рывка плавно
        if (proceduralAnimator != null)
        {
            proceduralAnimator.AnimateDashEnd();
        }
        
        // On the next physics step MoveLogic rewrites the horizontal velocity from input again, so
        // the dash's extra speed ends there.
        isDashing = false;
    }
    
    /// <summary>
    /// Corner Sliding - нормализует движение при скольжении по углам
    /// </summary>
    private void ApplyCornerSliding()
    {
        if (isDashing || isEating) return;
        
        Vector2 input = controls.Gameplay.Move.ReadValue<Vector2>();
        if (input.magnitude < 0.1f) return;
        
        Vector3 camForward = cameraTransform.forward;
        Vector3 camRight = cameraTransform.right;
        camForward.y = 0; camRight.y = 0;
        camForward.Normalize(); camRight.Normalize();
        
        Vector3 moveDir = (camForward * input.y + camRight * input.x).normalized;
        
        // Проверяем касания препятствий впереди
        float radius = playerCollider.bounds.extents.x;
        float checkDist = cornerCheckDistance + radius;
        Vector3 origin = transform.position + Vector3.up * 0.5f;
        
        bool hitFront = Physics.Raycast(origin, moveDir, checkDist, obstacleLayer);
        
        if (!hitFront) return;
        
        // Если препятствие впереди, проверяем углы для slide
        Vector3 leftDiag = Quaternion.Euler(0, 45f, 0) * moveDir;
        Vector3 rightDiag = Quaternion.Euler(0, -45f, 0) * moveDir;
        
        bool leftBlocked = Physics.Raycast(origin, leftDiag, checkDist, obstacleLayer);
        bool rightBlocked = Physics.Raycast(origin, rightDiag, checkDist, obstacleLayer);
        
        Vector3 slideDir = Vector3.zero;
        
        // Если свободна левая диагональ, толкаем влево
        if (!leftBlocked && rightBlocked)
        {
            // Cross(Vector3.up, moveDir) is the horizontal perpendicular on the +45° side: moveDir
            // (0,0,1) gives (1,0,0).
            slideDir = Vector3.Cross(Vector3.up, moveDir).normalized * cornerSlideForce;
        }
        // Если свободна правая диагональ, толкаем вправо
        else if (!rightBlocked && leftBlocked)
        {
            slideDir = -Vector3.Cross(Vector3.up, moveDir).normalized * cornerSlideForce;
        }
        // Если обе свободны, выбираем направление на замере боков
        else if (!leftBlocked && !rightBlocked)
        {
            Vector3 perpendicular = Vector3.Cross(Vector3.up, moveDir) * radius;
            bool leftClear = !Physics.Raycast(origin + perpendicular, moveDir, checkDist, obstacleLayer);
            bool rightClear = !Physics.Raycast(origin - perpendicular, moveDir, checkDist, obstacleLayer);
            
            if (!leftClear && rightClear)
                slideDir = -Vector3.Cross(Vector3.up, moveDir).normalized * cornerSlideForce;
            else if (leftClear && !rightClear)
                slideDir = Vector3.Cross(Vector3.up, moveDir).normalized * cornerSlideForce;
        }
        
        // Применяем force  только если нашли направление
        if (slideDir != Vector3.zero)
        {
            // VelocityChange adds cornerSlideForce m/s regardless of mass. While MoveLogic runs,
            // it rewrites the horizontal velocity at the start of the next step, so this push
            // lasts one step and does not pile up.
            rb.AddForce(slideDir, ForceMode.VelocityChange);
        }
    }
    
    /// <summary>
    /// Wall Slide - замедляет скольжение при касании стен
    /// </summary>
    private void ApplyWallSlide()
    {
        if (IsGrounded()) return; // На земле wall slide не нужен
        
        // Проверяем касания со стенами
        float radius = playerCollider.bounds.extents.x;
        // The rays run along the player's own forward and right axes, 0.1 m beyond the half width,
        // so only obstacles within 0.1 m of the sides count.
        Vector3 origin = transform.position + Vector3.up * 0.5f;
        
        // Проверяем вперед, назад, вправо, влево
        bool touchingWall = 
            Physics.Raycast(origin, transform.forward, radius + 0.1f, obstacleLayer) ||
            Physics.Raycast(origin, -transform.forward, radius + 0.1f, obstacleLayer) ||
            Physics.Raycast(origin, transform.right, radius + 0.1f, obstacleLayer) ||
            Physics.Raycast(origin, -transform.right, radius + 0.1f, obstacleLayer);
        
        // Если касаем стены и падаем, замедляем вертикальное падение
        if (touchingWall && rb.linearVelocity.y <= 0)
        {
            Vector3 velocity = rb.linearVelocity;
            
            // Сохраняем горизонтальную скорость, но уменьшаем вертикальную
            velocity.x *= 0.9f;
            velocity.z *= 0.9f;
            
            if (Mathf.Abs(velocity.y) < 0.5f)
            {
                velocity.y = -2f; // Маленькое падение вместо полной остановки
            }
            
            rb.linearVelocity = velocity;
        }
    }
    
    private void HandleInteractionInput()
    {
        // With no target, the indicator is hidden and nothing else happens.
        if (currentFoodTarget == null) 
        {
            if (eatIndicatorUI != null && eatIndicatorUI.gameObject.activeSelf) 
                eatIndicatorUI.gameObject.SetActive(false);
            return;
        }
        
        if (eatIndicatorUI != null && !eatIndicatorUI.gameObject.activeSelf) 
            eatIndicatorUI.gameObject.SetActive(true);

        // Polled every frame rather than event-driven, so the progress keeps counting for as long
        // as the button stays down.
        bool isHolding = controls.Gameplay.Interact.IsPressed();

        if (isHolding)
        {
            // Eating starts only on the ground, and StartEating restarts the timer from zero.
            if (!isEating && IsGrounded())
            {
                StartEating();
            }

            eatTimer += Time.deltaTime;

            // For example, with eatTime 2 and 0.5 s held, the fill is 0.25.
            if (eatIndicatorUI != null)
                eatIndicatorUI.fillAmount = eatTimer / currentFoodTarget.eatTime;

            if (eatTimer >= currentFoodTarget.eatTime)
            {
                // ConsumeFood destroys and clears the target, so on the next frame this method
                // takes the no-target branch.
                ConsumeFood();
            }
        }
        else
        {
            if (isEating)
            {
                // Releasing before eatTime consumes nothing and resets the progress.
                StopEating();
            }
            if (eatIndicatorUI != null) eatIndicatorUI.fillAmount = 0f;
        }
    }
    
    private void OnTriggerEnter(Collider other)
    {
        // The newest food trigger entered replaces the previous target, and the old one is
        // unhighlighted. Re-entering the same food only highlights it again.
        if (other.CompareTag("Food"))
        {
            EdibleObject food = other.GetComponent<EdibleObject>();
            if (food == null) return;
            
            // Деактивируем предыдущую цель если она есть
            if (currentFoodTarget != null && currentFoodTarget != food)
            {
                currentFoodTarget.Unhighlight();
            }
            
            currentFoodTarget = food;
            currentFoodTarget.Highlight();
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Food"))
        {
            // Leaving a food trigger that is not the current target changes nothing, so after
            // switching targets the new one stays selected.
            if (currentFoodTarget != null && currentFoodTarget.gameObject == other.gameObject)
            {
                // Деактивируем подсветку перед обнулением цели
                currentFoodTarget.Unhighlight();
                currentFoodTarget = null;
                StopEating();
                if (eatIndicatorUI != null) eatIndicatorUI.gameObject.SetActive(false);
            }
        }
    }

    private void StartEating()
    {
        isEating = true;
        eatTimer = 0f; 
        // Zeroed once here; FixedUpdate then skips movement while eating, so only gravity moves
        // the body.
        rb.linearVelocity = Vector3.zero;
        if (eatIndicatorUI != null) eatIndicatorUI.fillAmount = 0f;
        
        // Запускаем кэшированный звук с правильными параметрами
        _audioSource.clip = _audioEat;
        _audioSource.loop = true;
        _audioSource.Play();
        // AnimateEating() теперь вызывается в UpdateAnimations() для синхронизации с состоянием isEating
    }
    
    private void StopEating()
    {
        isEating = false;
        eatTimer = 0f;
        
        // Сбрасываем анимацию еды
        if (proceduralAnimator != null)
        {
            proceduralAnimator.AnimateEatEnd();
        }
        
        _audioSource.loop = false;
        // Stop halts whatever clip is on the shared source, not only the eating sound.
        _audioSource.Stop();
    }

    private void ConsumeFood()
    {
        // All of the target's values are read before Destroy, and the reference is cleared right
        // after it, so no later code touches the destroyed object.
        AddSaturation(currentFoodTarget.nutritionValue);
        if (ScoreManager.Instance != null && currentFoodTarget.scoreValue > 0)
        {
            ScoreManager.Instance.AddBellyScore(currentFoodTarget.scoreValue);
        }

        // Обработка HP
        if (currentFoodTarget.healAmount > 0)
        {
            Heal(currentFoodTarget.healAmount);
        }

        // Проигрываем звук удовлетворения (Rabbit Growth/Happy)
        PlaySound(_audioRabbitGrowth, rabbitGrowthVolume);
        
        if (eatIndicatorUI != null) eatIndicatorUI.gameObject.SetActive(false);
        
        Destroy(currentFoodTarget.gameObject);
        currentFoodTarget = null;
        onNoise.Invoke(transform.position);
        StopEating();
    }

    public void AddSaturation(float amount)
    {
        // Clamp keeps saturation within 0..1: 0.8 + 0.3 gives 1, and a negative amount lowers it.
        saturation = Mathf.Clamp01(saturation + amount);
        // Each call stops the previous tween, so only the latest target is written.
        if (scaleCoroutine != null) StopCoroutine(scaleCoroutine);
        scaleCoroutine = StartCoroutine(SmoothScaleUpdate());
    }
    
    /// <summary>
    /// Плавно обновляет масштаб в течение 0.3 секунд
    /// </summary>
    private IEnumerator SmoothScaleUpdate()
    {
        // The target is fixed from the saturation at the moment the tween starts.
        float targetScale = Mathf.Lerp(1f, maxScaleMultiplier, saturation);
        Vector3 targetScaleVec = Vector3.one * targetScale;
        Vector3 startScale = transform.localScale;
        
        float duration = 0.3f;
        float elapsed = 0f;
        
        // Плавное изменение масштаба
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            
            // Применяем анимацию
            t = 1f + 2.70158f * Mathf.Pow(t - 1f, 3f) + 1.70158f * Mathf.Pow(t - 1f, 2f);
            
            transform.localScale = Vector3.Lerp(startScale, targetScaleVec, Mathf.Clamp01(t));
            
            // Обновляем базовый масштаб  для ProceduralAnimator
            if (proceduralAnimator != null)
            {
                proceduralAnimator.UpdateBaseScale(transform.localScale);
            }
            
            yield return null;
        }
        
        // Финальное значение
        transform.localScale = targetScaleVec;
        // Mass and collider size change only here, at the end. A tween stopped midway never
        // applies them; the replacing tween started by AddSaturation applies them when it
        // finishes.
        rb.mass = Mathf.Lerp(1f, massMultiplier, saturation);
        UpdateColliderSize(targetScale);
        
        // Финальное обновление базового масштаба
        if (proceduralAnimator != null)
        {
            proceduralAnimator.UpdateBaseScale(targetScaleVec);
        }
    }

    /// <summary>
    /// The instant counterpart of SmoothScaleUpdate, used at start, by the fat shield and by
    /// ResetSaturation.
    /// </summary>
    private void UpdatePhysicalStats() 
    {
        // A running tween would write its old target back over these values.
        if (scaleCoroutine != null) StopCoroutine(scaleCoroutine);
        float currentScale = Mathf.Lerp(1f, maxScaleMultiplier, saturation);
        transform.localScale = Vector3.one * currentScale;
        rb.mass = Mathf.Lerp(1f, massMultiplier, saturation);
        UpdateColliderSize(currentScale);
        
        // Обновляем базовый масштаб  для ProceduralAnimator
        if (proceduralAnimator != null)
        {
            proceduralAnimator.UpdateBaseScale(Vector3.one * currentScale);
        }
    }

    public void TakeDamage(int damage, Vector3? knockbackSource = null)
    {
        if (isDead || isInvincible)
            return;
        ChangeAudio(_audioTakeDamage);
        
        // Стоимость жира: больше жира - больше очков потеряется
        if (ScoreManager.Instance != null && saturation > 0)
        {
            int currentScore = ScoreManager.Instance.GetBellyScore();
            
            if (currentScore > 0)
            {
                // Рассчитываем процент очков, который нужно потерять
                // Base процент умножаем на (saturation + 0.5) как вес
                float scoreLossPercent = fatShieldScoreLossPercent * (saturation + 0.5f);
                int scoreToLose = Mathf.RoundToInt(currentScore * scoreLossPercent);
                
                if (scoreToLose > 0)
                {
                    ScoreManager.Instance.RemoveBellyScore(scoreToLose);
                    Debug.Log($"[TakeDamage] При урона потеряно {scoreToLose} очков (saturation: {saturation:F2}, loss%: {fatShieldScoreLossPercent})");
                }
            }
        }
        
        // Saturation is still its pre-hit value here, since the score loss above does not change
        // it. This branch leaves health untouched and grants invincibility just as a normal hit
        // does.
        if (saturation >= fatShieldThreshold)
        {
            saturation = 0;
            UpdatePhysicalStats();
            
            StartCoroutine(FatShieldBoostRoutine());
            
            if (knockbackSource.HasValue)
                ApplyKnockback(knockbackSource.Value);
            
            StartCoroutine(InvincibilityRoutine());
            
            if (proceduralAnimator != null)
                proceduralAnimator.AnimateDamage();
            
            onDamage?.Invoke();
            return;
        }
        
        // Health is not clamped: 1 health and 3 damage give -2, which still triggers Die below.
        currentHealth -= damage;
        onHealthChanged?.Invoke(currentHealth, maxHealth);
        
        // Отталкивание от источника урона
        if (knockbackSource.HasValue)
            ApplyKnockback(knockbackSource.Value);
        
        if (currentHealth <= 0)
        {
            Die();
        }
        else
        {
            StartCoroutine(InvincibilityRoutine());
            
            // Запускаем процедурную анимацию получения урона
            if (proceduralAnimator != null)
            {
                proceduralAnimator.AnimateDamage();
            }
            
            onDamage?.Invoke();
        }
    }
    
    private void ApplyKnockback(Vector3 source)
    {
        // The source's height is discarded by forcing y to 0.3. A source directly behind gives
        // (0,0,1), then ≈ (0, 0.29, 0.96) after normalizing. A source at the player's exact
        // position gives a zero vector, so the push goes straight up.
        Vector3 direction = (transform.position - source).normalized;
        direction.y = 0.3f;
        direction.Normalize();

        rb.linearVelocity = Vector3.zero;
        rb.AddForce(direction * knockbackForce, ForceMode.Impulse);
        // For these 0.2 s MoveLogic skips its velocity write so the impulse is not overwritten.
        knockbackEndTime = Time.time + 0.2f;
    }

    private IEnumerator InvincibilityRoutine()
    {
        isInvincible = true;
        float elapsed = 0f;
        float blinkInterval = 0.1f;
        bool visible = true;

        // With the defaults this loops 1.5 / 0.1 = 15 times, and the first toggle hides the
        // renderers. elapsed counts intervals rather than real time, and the renderers are always
        // re-enabled after the loop.
        while (elapsed < invincibilityDuration)
        {
            visible = !visible;
            foreach (var renderer in playerRenderers)
            {
                if (renderer != null)
                    renderer.enabled = visible;
            }
            yield return new WaitForSeconds(blinkInterval);
            elapsed += blinkInterval;
        }

        foreach (var renderer in playerRenderers)
        {
            if (renderer != null)
                renderer.enabled = true;
        }
        isInvincible = false;
    }

    private IEnumerator FatShieldBoostRoutine()
    {
        // With the defaults, speed goes from 8 to 12 for 1 s and then back to the captured 8.
        float originalSpeed = baseSpeed;
        baseSpeed *= fatShieldSpeedBoost;        
        
        yield return new WaitForSeconds(fatShieldBoostDuration);
        
        baseSpeed = originalSpeed;
    }
    
    private void Die()
    {
        // isDead gates Update, FixedUpdate, TakeDamage and Heal. Making the body kinematic stops
        // physics from moving it further.
        isDead = true;
        Debug.Log("Player DIED! Triggering death animation");
        ChangeAudio(_audioDeath);
        controls.Gameplay.Disable();
        rb.linearVelocity = Vector3.zero;
        rb.isKinematic = true;
        
        // Останавливаем (фейдим) музыку уровня - только один раз!
        if (_levelMusic != null)
        {
            StartCoroutine(FadeOutMusicRoutine(_levelMusic));
        }
        
        if (animator != null)
        {
            // Сбрасываем все параметры аниматора, чтобы триггер Die сработал гладко
            // Это важно: другие состояния должны быть отключены перед Die
            animator.SetFloat(AnimSpeed, 0f);
            animator.SetBool(AnimIsJumping, false);
            animator.SetBool(AnimIsDashing, false);
            animator.SetBool(AnimIsEating, false);
            animator.SetBool(AnimIsGrounded, true);
            
            animator.SetTrigger(AnimDieTrigger);
            Debug.Log($"Animator: Die trigger set. Animator enabled: {animator.enabled}");
        }
        else
        {
            Debug.LogError("Animator is NULL! Cannot play death animation.");
        }
        
        onDeath?.Invoke();
    }
    
    /// <summary>
    /// Плавно приглушает музыку до тишины
    /// </summary>
    private IEnumerator FadeOutMusicRoutine(AudioSource musicSource)
    {
        // The fade is linear: from 0.3, the volume is 0.15 at 0.25 s, and the source is stopped
        // once 0.5 s has passed.
        float startVol = musicSource.volume;
        float duration = 0.5f; // Время затухания
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Плавно меняем громкость
            musicSource.volume = Mathf.Lerp(startVol, 0f, elapsed / duration);
            yield return null;
        }

        musicSource.Stop(); // Полная остановка
    }

    public void Heal(int amount)
    {
        if (isDead || amount <= 0) return;
        if (currentHealth >= maxHealth) return;

        // Capped at maxHealth: 1 + 5 with a maximum of 3 gives 3. The early returns mean the event
        // only fires when health can actually rise.
        currentHealth = Mathf.Min(currentHealth + amount, maxHealth);
        onHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    public int GetCurrentHealth() => currentHealth;
    public bool IsAlive() => !isDead;
    public float GetCurrentStamina() => currentStamina;
    public float GetMaxStamina() => maxStamina;
    public float GetSaturation() => saturation;

    /// <summary>
    /// Сбрасывает насыщение игрока до 0, возвращая его в худое состояние.
    /// </summary>
    public void ResetSaturation()
    {
        // Instant, and UpdatePhysicalStats also cancels any running scale tween.
        saturation = 0f;
        UpdatePhysicalStats();
        Debug.Log("[PlayerController] Сытость сброшена! Снова худой и быстрый.");
    }

    /// <summary>
    /// Блокирует управление игрока и сбрасывает скорость.
    /// Вызывается, когда уровень пройден.
    /// </summary>
    public void SetLevelComplete()
    {
        if (isDead) return;
    
        Debug.Log("[PlayerController] Уровень завершён! Блокируем управление.");
        
        // 1. ВЫКЛЮЧАЕМ МУЗЫКУ
        if (_levelMusic != null)
        {
            StartCoroutine(FadeOutMusicRoutine(_levelMusic));
        }
    
        // Setting isInvincible directly makes TakeDamage return early from now on. Update still
        // runs, but gameplay input is disabled and any eating is stopped.
        isInvincible = true;
        controls.Gameplay.Disable();
    
        rb.linearVelocity = Vector3.zero;
        if (isEating) StopEating();
    }
}
