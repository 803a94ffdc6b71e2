/*
 * Drives an enemy whose working position is an aim marker kept on the ground plane: the marker
 * patrols a rectangle, rushes to noises, chases the player and is used to fire at them. Update
 * decides every frame whether the player is visible and stores the result in _isSeePlayer.
 * CheckLineOfSight, run on a timer every checkInterval, turns that flag into state changes and a
 * detection timer that triggers FireSequence. Each state change first calls
 * StopAllStateCoroutines, and all marker movement goes through RequestMoveTo, so at most one
 * MoveMarker is running at a time. Short sounds share one source and search muttering uses a
 * separate looping one.
 */
using UnityEngine;

public class Farmer : MonoBehaviour
{
    // =====================
    // 🎧 AUDIO
    // =====================
    [Header("Audio Sources (ВАЖНО)")]
    [Tooltip("Для коротких звуков (Выстрел, Удар, Крик). Loop = false")]
    [SerializeField] private AudioSource _sfxSource; 
    
    [Tooltip("Для длительных звуков (Поиск/Бормотание). Loop = true")]
    [SerializeField] private AudioSource _loopSource;

    [Header("Audio Clips & Volume")]
    [SerializeField] private AudioClip[] _audioFireClips;
    [SerializeField] private AudioClip[] _audioReactToNoiseClips;
    [SerializeField] private AudioClip[] _audioSearchingClips;
    [Tooltip("Звук, когда перестал искать (Эх... Показалось...)")]
    [SerializeField] private AudioClip[] _audioGiveUpClips;
    [SerializeField] private AudioClip[] _audioDodgeClips;
    [SerializeField] private AudioClip[] _audioDamageRabbitClips;

    /// <summary>
    /// Each volume is used as the PlayOneShot scale for that sound, except searchVolume, which is
    /// set directly on the looping source.
    /// </summary>
    [Range(0f, 1f)] public float fireVolume = 0.5f;
    [Range(0f, 1f)] public float reactVolume = 0.7f;
    [Range(0f, 1f)] public float searchVolume = 0.3f; // Тихо для лупа
    [Range(0f, 1f)] public float giveUpVolume = 0.5f;
    [Range(0f, 1f)] public float dodgeVolume = 0.6f;
    [Range(0f, 1f)] public float damageVolume = 0.8f;

    // =====================
    // ⚙️ SETTINGS
    // =====================
    [Header("Layers")]
    public LayerMask obstacleMask = 1 << 8;
    public LayerMask playerMask = 1 << 9;
    public LayerMask groundMask = 1;

    [Header("References")]
    public Transform aimMarker;
    public PlayerController player;
    public GameObject muzzleFlash;

    [Header("Patrol Rectangle Area")]
    public Vector3 patrolRectCenter = Vector3.zero;
    /// <summary>
    /// X is the half-width along world X and Y the half-depth along world Z; MoveMarker clamps
    /// every target into this rectangle, so with center at zero and half size (20, 15) a noise at x
    /// = 30 is approached only up to x = 20.
    /// </summary>
    public Vector2 patrolRectHalfSize = new Vector2(20f, 15f);

    [Header("Patrol")]
    public Vector3 patrolAreaCenter = Vector3.zero;
    public float patrolAreaRadius = 45f;
    public float patrolSpeed = 3f;
    public float patrolPause = 2f;

    [Header("Detection")]
    public float detectionTimeNeeded = 1.5f;
    public float checkInterval = 0.1f;   
    public float detectionRadius = 8f;   

    [Header("Search")]
    public float searchDuration = 5f;
    public float searchRadius = 6f;
    public float searchMoveSpeed = 4f;
    public float searchPointInterval = 1.2f;

    [Header("Tracking & Attack")]
    public float trackingSpeed = 9f;
    private bool canFire = true;
    public float fireCooldown = 2f;

    [Header("Accuracy & Dodge")]
    public float chargeTime = 0.5f; // Сколько времени дается на увертку после выстрела
    public float lockTime = 0.3f;   // Фиксация метки
    public float shotHitRadius = 2.46f; // Радиус урона по меткам
    /// <summary>
    /// Created on the first lock and reused afterwards, only toggled active.
    /// </summary>
    private GameObject debugRing;

    // =====================
    // STATE
    // =====================
    private enum State
    {
        Patrol,
        ReactToNoise,
        Tracking,
        SearchingLastSeen
    }

    /// <summary>
    /// Starts as Patrol, the first enum value, which is what keeps the PatrolLoop started in Start
    /// running.
    /// </summary>
    private State currentState;
    private float detectionTimer;
    /// <summary>
    /// True for the whole charge, lock and shot; while set, detection stops growing, tracking moves
    /// pause and noises are ignored.
    /// </summary>
    private bool isShooting = false;
    private Vector3 lastKnownPlayerPos;
    private float searchEndTime;
    private Coroutine moveCoroutine;
    private Coroutine patrolCoroutine;
    private Coroutine searchCoroutine;
    private bool _isSeePlayer;
    private bool isReady = false; // Флаг готовности (прогрев)
    /// <summary>
    /// Every marker position is flattened to this height, so distances compare X and Z only.
    /// </summary>
    private const float GROUND_Y = 0.05f;

    // =====================
    // UNITY METHODS
    // =====================
    void Start()
    {
        // Начальные проверки аудио
        if (_sfxSource == null) Debug.LogError("Не назначен SFX AudioSource!");
        if (_loopSource == null) Debug.LogError("Не назначен Loop AudioSource!");

        // Subscribed here and removed again in OnDestroy.
        if (player != null)
            player.onNoise.AddListener(ReactToNoise);

        if (aimMarker != null)
            aimMarker.position = new Vector3(transform.position.x, GROUND_Y, transform.position.z);

        patrolCoroutine = StartCoroutine(PatrolLoop());
        // The second argument is the initial delay, so this constant makes the first check run
        // after 0.05 s; checkInterval is read once here, so changing it later does not change the
        // rate.
        InvokeRepeating(nameof(CheckLineOfSight), GROUND_Y, checkInterval);
        StartCoroutine(WarmupRoutine());
    }

    System.Collections.IEnumerator WarmupRoutine()
    {
        isReady = false;
        // While isReady is false, CheckLineOfSight and ReactToNoise return at once, though Update
        // keeps refreshing _isSeePlayer.
        yield return new WaitForSeconds(2f); // Спим 2 секунды даже если игрок в лицо ворвется
        isReady = true;
    }

    void Update()
    {
        if (player == null || !player.IsAlive()) 
        {
            _isSeePlayer = false;
            StopLoopingAudio(); // Умер — замолкаем.
            return;
        }

        // Range is measured from the marker, not the farmer's transform, and aimMarker is read
        // here without a null check, so it must be assigned.
        if (Vector3.Distance(GetPlayerGroundPos(), aimMarker.position) > detectionRadius)
        {
            _isSeePlayer = false;
            return;
        }

        // Both ends are lifted half a unit, and any obstacleMask hit between farmer and player
        // blocks sight even inside the detection radius.
        Vector3 origin = transform.position + Vector3.up * 0.5f;
        Vector3 target = player.transform.position + Vector3.up * 0.5f;
        Vector3 dir = (target - origin).normalized;
        float dist = Vector3.Distance(origin, target);

        if (Physics.Raycast(origin, dir, dist, obstacleMask))
        {
            _isSeePlayer = false;
            return;
        }

        _isSeePlayer = true;
    }

    // =====================
    // AUDIO HELPERS
    // =====================

    private void PlaySFX(AudioClip[] clips, float volumeScale)
    {
        if (clips == null || clips.Length == 0 || _sfxSource == null) return;

        int randomIndex = Random.Range(0, clips.Length);
        _sfxSource.pitch = Random.Range(0.95f, 1.05f);
        _sfxSource.PlayOneShot(clips[randomIndex], volumeScale);
    }

    // Запуск цикла (Поиск/Бормотание)
    private void PlayLoopingAudio(AudioClip[] clips, float volume)
    {
        // Only the looping source is touched here; one-shot sounds keep playing.
        if (clips == null || clips.Length == 0 || _loopSource == null) return;

        // Если уже играет зацикленный звук (и наш Loop до сих пор крутится),
        // то мы ничего не делаем, он продолжит играть ВЕЧНО без пауз
        if (_loopSource.isPlaying && _loopSource.loop) return;

        int randomIndex = Random.Range(0, clips.Length);
        _loopSource.Stop();
        _loopSource.clip = clips[randomIndex];
        _loopSource.volume = volume;
        _loopSource.loop = true;
        _loopSource.pitch = 1.0f;
        _loopSource.Play();
    }

    // Выключение луп-звука
    private void StopLoopingAudio()
    {
        if (_loopSource != null && _loopSource.isPlaying)
        {
            _loopSource.Stop();
            // Clearing loop and clip means the next PlayLoopingAudio passes its early return and
            // picks a fresh random clip.
            _loopSource.loop = false; 
            _loopSource.clip = null;  
        }
    }

    // =====================
    // DETECTION LOGIC
    // =====================
    void CheckLineOfSight()
    {
        if (!isReady) return;

        // While tracking, every check re-targets the marker to the player's current spot, whether
        // or not the player is seen.
        if (currentState == State.Tracking && !isShooting)
        {
            RequestMoveTo(GetPlayerGroundPos(), trackingSpeed);
        }

        if (_isSeePlayer)
        {
            StopLoopingAudio(); // Заткнул бормотание, тк увидел игрока!
            
            if (isShooting) return;

            // The timer only grows while no shot is in progress.
            detectionTimer += checkInterval;
            lastKnownPlayerPos = GetPlayerGroundPos();

            // The first sighting from any other state switches to tracking and starts the chase.
            if (currentState != State.Tracking)
            {
                EnterTracking();
                RequestMoveTo(lastKnownPlayerPos, trackingSpeed);
            }

            if (detectionTimer >= detectionTimeNeeded && canFire)
            {
                StartCoroutine(FireSequence());
            }
        }
        else
        {
            if (isShooting) return;

            // Each unseen check removes three intervals: with a timer of 0.6 and interval 0.1, two
            // missed checks bring it to 0 and, while tracking, the search starts.
            detectionTimer = Mathf.Max(0, detectionTimer - checkInterval * 3f);
            if (currentState == State.Tracking && detectionTimer <= 0f)
            {
                EnterSearchingLastSeen();
            }
        }
    }

    // =====================
    // COMBAT
    // =====================
    private System.Collections.IEnumerator FireSequence()
    {
        // Чтобы луп-звук не мешался, оборвем его
        StopLoopingAudio();

        // These flags are set before the first yield, so checks that run during the charge cannot
        // start a second sequence.
        canFire = false;
        isShooting = true;
        detectionTimer = 0f;

        Vector3 lastValidPlayerPos = GetPlayerGroundPos();

        float timer = 0f;
        // Charge phase: for chargeTime seconds the marker follows the player every frame.
        while (timer < chargeTime)
        {
            if (player != null)
            {
                lastValidPlayerPos = GetPlayerGroundPos();
            }

            if (aimMarker != null)
                aimMarker.position = lastValidPlayerPos;
                
            timer += Time.deltaTime;
            yield return null;
        }

        // Stopping the move leaves the marker fixed where the charge ended.
        if (moveCoroutine != null) StopCoroutine(moveCoroutine);
        Debug.Log("<color=yellow>LOCK!</color>");
        DrawDebugRing(aimMarker.position, shotHitRadius); 

        // During this lock the player can dodge by moving more than shotHitRadius from the frozen
        // marker; with 2.46, ending 3 units away counts as a dodge.
        yield return new WaitForSeconds(lockTime);

        if (debugRing != null) debugRing.SetActive(false);

        // Выстрел
        if (muzzleFlash) muzzleFlash.SetActive(true);
        PlaySFX(_audioFireClips, fireVolume);

        // Without a living player the marker's own last position is used, so the distance is zero
        // and the hit branch runs, with TakeDamage skipped by its own check.
        Vector3 finalHitPos = (player != null && player.IsAlive()) ? GetPlayerGroundPos() : lastValidPlayerPos;

        if (Vector3.Distance(aimMarker.position, finalHitPos) <= shotHitRadius)
        {
            Debug.Log("<color=red>ПОПАДАНИЕ!</color>");
            if (player != null && player.IsAlive())
            {
                player.TakeDamage(1, transform.position);
            }
            PlaySFX(_audioDamageRabbitClips, damageVolume);
        }
        else
        {
            Debug.Log("<color=green>УВОРОТ!</color>");
            PlaySFX(_audioDodgeClips, dodgeVolume);
        }

        yield return new WaitForSeconds(0.15f);
        if (muzzleFlash) muzzleFlash.SetActive(false);

        // isShooting clears before the cooldown, so detection builds again from zero while canFire
        // still blocks the next shot.
        isShooting = false;
        yield return new WaitForSeconds(fireCooldown);
        canFire = true;
    }

    // =====================
    // NOISE (Шум от игрока)
    // =====================
    void ReactToNoise(Vector3 pos)
    {
        if (!isReady) return; 
        if (isShooting) return;

        // Хватит ныть "А-а-а что это" — замолкаем и идем туда!
        StopLoopingAudio();

        // Ого, что это?!
        PlaySFX(_audioReactToNoiseClips, reactVolume);

        // The noise position is flattened to the marker height before the move.
        Vector3 groundedPos = new Vector3(pos.x, GROUND_Y, pos.z);
        EnterReactToNoise(groundedPos);
    }

    private void EnterReactToNoise(Vector3 pos)
    {
        currentState = State.ReactToNoise;
        StopAllStateCoroutines();
        // Moves much faster than any configured speed so the marker rushes to the noise.
        RequestMoveTo(pos, 28f);
        // Stored as the patrol coroutine, so a later noise or state cancels it; the state check
        // inside keeps it from overriding a later state.
        patrolCoroutine = StartCoroutine(DelayedPatrol(2f));
    }

    private void EnterTracking()
    {
        currentState = State.Tracking;
        StopLoopingAudio(); // Хватит бормотать, если рывком перешли в Охоту
        StopAllStateCoroutines();
    }

    private void EnterSearchingLastSeen()
    {
        currentState = State.SearchingLastSeen;
        PlayLoopingAudio(_audioSearchingClips, searchVolume); // Заварил кашу, начал ломать кусты
        StopAllStateCoroutines();

        // The search center is read directly from the player's current position at the moment the
        // search starts.
        lastKnownPlayerPos = GetPlayerGroundPos();
        searchEndTime = Time.time + searchDuration;
        searchCoroutine = StartCoroutine(SearchRoutine());
    }

    private Vector3 GetRandomPatrolPointRect()
    {
        // Picks a uniform point inside the rectangle around patrolRectCenter.
        float randomX = Random.Range(-patrolRectHalfSize.x, patrolRectHalfSize.x);
        float randomZ = Random.Range(-patrolRectHalfSize.y, patrolRectHalfSize.y);

        return new Vector3(
            patrolRectCenter.x + randomX,
            GROUND_Y,
            patrolRectCenter.z + randomZ
        );
    }

    private void EnterPatrol()
    {
        // The give-up sound plays only when a search ends; leaving ReactToNoise returns to patrol
        // silently.
        if (currentState == State.SearchingLastSeen) 
        {
            // Плюнул с досады, громко прозвучит в тишине
            PlaySFX(_audioGiveUpClips, giveUpVolume);
        }

        Debug.Log("Поиск окончен. Переход в патруль.");
        currentState = State.Patrol;
        StopLoopingAudio(); // Бормотание перегорело, успокоился
        StopAllStateCoroutines();
        patrolCoroutine = StartCoroutine(PatrolLoop());
    }

    // =====================
    // COROUTINES & MOVEMENT
    // =====================
    System.Collections.IEnumerator SearchRoutine()
    {
        while (Time.time < searchEndTime && currentState == State.SearchingLastSeen)
        {
            // The sphere offset is flattened by overwriting Y, so points fall within searchRadius
            // of the center in X and Z, and MoveMarker then clamps them into the rectangle.
            Vector3 point = lastKnownPlayerPos + Random.insideUnitSphere * searchRadius;
            point.y = GROUND_Y;
            RequestMoveTo(point, searchMoveSpeed);
            // A move still under way when this wait ends is replaced by the next point.
            yield return new WaitForSeconds(searchPointInterval);
        }
        
        // Reached when the search time runs out.
        EnterPatrol(); 
    }

    System.Collections.IEnumerator PatrolLoop()
    {
        while (currentState == State.Patrol)
        {
            Vector3 targetPoint = GetRandomPatrolPointRect();
            RequestMoveTo(targetPoint, patrolSpeed);
            // With patrolPause 2 the wait falls between 1.5 and 3 seconds.
            yield return new WaitForSeconds(patrolPause + Random.Range(-0.5f, 1f)); // Чуть-чуть паузы между маршрутами, чтобы звучал естественнее
        }
    }

    System.Collections.IEnumerator DelayedPatrol(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Returns to patrol only if nothing has changed the state during the delay.
        if (currentState == State.ReactToNoise)
        {
            EnterPatrol();
        }
    }

    private void RequestMoveTo(Vector3 target, float speed)
    {
        if (moveCoroutine != null) StopCoroutine(moveCoroutine);
        moveCoroutine = StartCoroutine(MoveMarker(target, speed));
    }

    System.Collections.IEnumerator MoveMarker(Vector3 target, float speed)
    {
        target.x = Mathf.Clamp(target.x, patrolRectCenter.x - patrolRectHalfSize.x, patrolRectCenter.x + patrolRectHalfSize.x);
        target.z = Mathf.Clamp(target.z, patrolRectCenter.z - patrolRectHalfSize.y, patrolRectCenter.z + patrolRectHalfSize.y);
        target.y = GROUND_Y;

        Vector3 start = aimMarker.position;
        float distance = Vector3.Distance(start, target);
        
        // A target within 0.1 of the marker ends the move at once.
        if (distance < 0.1f) yield break;

        float journey = 0f;
        while (journey < 1f)
        {
            // Progress grows by speed / distance per second, giving a constant speed: 12 units at
            // speed 3 takes 4 seconds; Lerp clamps overshoot and the final assignment snaps the
            // marker onto the target.
            journey += Time.deltaTime * speed / distance;
            aimMarker.position = Vector3.Lerp(start, target, journey);
            yield return null;
        }
        aimMarker.position = target;
    }

    // =====================
    // TARGETING & STATE
    // =====================
    private Vector3 GetPlayerGroundPos()
    {
        // With no player this falls back to the farmer's own position, which is not flattened.
        if (player == null) return transform.position;
        return new Vector3(
            player.transform.position.x,
            GROUND_Y,
            player.transform.position.z
        );
    }

    private void StopAllStateCoroutines()
    {
        // Handles are cleared so later checks do not try to stop coroutines that already ended.
        if (moveCoroutine != null) { StopCoroutine(moveCoroutine); moveCoroutine = null; }
        if (patrolCoroutine != null) { StopCoroutine(patrolCoroutine); patrolCoroutine = null; }
        if (searchCoroutine != null) { StopCoroutine(searchCoroutine); searchCoroutine = null; }
    }

    // =====================
    // DEBUG & DESTROY
    // =====================
    void OnDrawGizmosSelected()
    {
        if (aimMarker != null)
        {
            Gizmos.color = new Color(1, 1, 0, 0.3f);
            // Yellow shows the sight range around the marker, red the hit radius, green the patrol
            // rectangle.
            Gizmos.DrawSphere(aimMarker.position, detectionRadius);
            
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(aimMarker.position, shotHitRadius);

            Gizmos.color = new Color(0, 1, 0, 0.3f);
            Gizmos.DrawWireCube(
                new Vector3(patrolRectCenter.x, GROUND_Y, patrolRectCenter.z),
                new Vector3(patrolRectHalfSize.x * 2, 0.1f, patrolRectHalfSize.y * 2)
            );
        }
    }

    void DrawDebugRing(Vector3 pos, float radius)
    {
        if (debugRing == null)
        {
            // The collider is removed so the ring does not affect physics; the scale is set only
            // here, and because Unity's cylinder is one unit wide, radius * 2 gives the hit
            // circle, though later changes to shotHitRadius are ignored.
            debugRing = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Destroy(debugRing.GetComponent<Collider>());
            debugRing.transform.localScale = new Vector3(radius * 2, 0.1f, radius * 2);
            debugRing.GetComponent<Renderer>().material.color = new Color(1, 0, 0, 0.5f);
        }
        debugRing.SetActive(true);
        debugRing.transform.position = pos;
    }

    void OnDestroy()
    {
        if (player != null)
            player.onNoise.RemoveListener(ReactToNoise);
    }
}
