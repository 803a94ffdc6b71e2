using UnityEngine;

/// <summary>
/// Keeps up to maxFoodCount food objects alive, adding at most one every spawnInterval seconds at a
/// random ground point inside spawnArea that is clear of obstacles.
/// </summary>
public class FoodSpawner : MonoBehaviour
{
    [Header("Настройки зоны")]
    public BoxCollider spawnArea; 

    [Header("Настройки еды")]
    public GameObject[] foodPrefabs;
    public int maxFoodCount = 20;
    public float spawnInterval = 2f;

    [Header("Физика и Земля")]
    [Tooltip("Слой земли (чтобы луч находил поверхность)")]
    public LayerMask groundLayer; 
    [Tooltip("Слой препятствий (камни), где спавнить НЕЛЬЗЯ")]
    public LayerMask obstacleLayer; 
    [Tooltip("Приподнять еду над землей (чтобы не застряла в текстурах)")]
    public float spawnHeightOffset = 0.5f;
    [Tooltip("Радиус проверки препятствий")]
    public float checkRadius = 0.5f;

    private System.Collections.Generic.List<GameObject> currentFoodObjects = new System.Collections.Generic.List<GameObject>();

    private void Start()
    {
        // Falls back to a BoxCollider on this object; if there is none, SpawnFood will throw when
        // it reads the bounds.
        if (spawnArea == null) spawnArea = GetComponent<BoxCollider>();
        StartCoroutine(SpawnRoutine());
    }

    System.Collections.IEnumerator SpawnRoutine()
    {
        while (true)
        {
            // Eaten or destroyed food compares equal to null in Unity, so pruning here frees slots
            // for new spawns.
            currentFoodObjects.RemoveAll(item => item == null);
            if (currentFoodObjects.Count < maxFoodCount) SpawnFood();
            yield return new WaitForSeconds(spawnInterval);
        }
    }

    void SpawnFood()
    {
        // Null prefab array is not guarded, only an empty one.
        if (foodPrefabs.Length == 0) return;

        // Пытаемся найти место 10 раз (чтобы не пропускать тики, если первый луч попал в камень)
        for (int i = 0; i < 10; i++)
        {
            // Bounds are world-space, so moving or scaling the area takes effect on the next
            // attempt.
            Bounds bounds = spawnArea.bounds;
            
            // 1. Случайная точка в зоне
            float randomX = Random.Range(bounds.min.x, bounds.max.x);
            float randomZ = Random.Range(bounds.min.z, bounds.max.z);
            
            // 2. Луч вниз (находим землю)
            Vector3 rayStart = new Vector3(randomX, bounds.center.y + 20f, randomZ);
            
            // The ray starts 20 units above the area centre and reaches 100 units, so ground more
            // than 80 units below the centre is never found.
            if (Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, 100f, groundLayer))
            {
                Vector3 potentialPos = hit.point;

                // 3. Проверяем препятствия
                if (!Physics.CheckSphere(potentialPos, checkRadius, obstacleLayer))
                {
                    // УСПЕХ!
                    GameObject prefabToSpawn = foodPrefabs[Random.Range(0, foodPrefabs.Length)];
                    
                    // Добавляем высоту (чтобы не застряло на полу ровно)
                    potentialPos.y += spawnHeightOffset;

                    // Создаем объект БЕЗ вращения (чтобы не упал на бок)
                    GameObject food = Instantiate(prefabToSpawn, potentialPos, Quaternion.identity);
                    
                    // Даем случайный поворот по оси Y (вокруг своей оси), это выглядит красиво
                    food.transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);

                    // Tracked only to count live food toward maxFoodCount.
                    currentFoodObjects.Add(food);
                    return; // Прерываем цикл, так как спавн успешен
                }
            }
        }
        // Если 10 попыток не увенчались успехом, просто пропускаем этот цикл спавна
    }

    void OnDrawGizmos()
    {
        if (spawnArea != null)
        {
            Gizmos.color = new Color(0, 1, 0, 0.2f);
            Gizmos.DrawCube(spawnArea.bounds.center, spawnArea.bounds.size);
        }
    }
}
