/*
 * Holds the values a piece of food gives when eaten, and shows or hides its highlight by moving
 * the object and all its children between the "Default" and "Interactable" layers. Awake looks up
 * both layer indices by name and starts the whole hierarchy on the default layer. Highlight and
 * Unhighlight use the isHighlighted flag, so repeated calls with no change skip the recursive
 * walk.
 */
using UnityEngine;

public class EdibleObject : MonoBehaviour
{
    [Header("Параметры еды")]
    [Tooltip("Насколько увеличится насыщение (0.0 - 1.0)")]
    public float nutritionValue = 0.1f; 

    [Tooltip("Сколько секунд удерживать кнопку E")]
    public float eatTime = 1.5f;

    [Tooltip("Очки за съедение")]
    public int scoreValue = 100;

    [Header("Лечение")]
    [Tooltip("Сколько HP восстановит еда (0 = не лечит)")]
    public int healAmount = 0;

    private int defaultLayer;
    private int interactableLayer;
    private bool isHighlighted = false;

    private void Awake()
    {
        // Подгружаем слои динамически (имена должны быть в Project Settings -> Tags and Layers!)
        defaultLayer = LayerMask.NameToLayer("Default");
        interactableLayer = LayerMask.NameToLayer("Interactable");

        // Инициализация: обычный слой
        SetLayerRecursively(gameObject, defaultLayer);
    }

    public void Highlight()
    {
        if (isHighlighted) return;
        SetLayerRecursively(gameObject, interactableLayer);
        isHighlighted = true;
    }

    public void Unhighlight()
    {
        if (!isHighlighted) return;
        SetLayerRecursively(gameObject, defaultLayer);
        isHighlighted = false;
    }

    // Рекурсивно применяет слой ко всем дочерним объектам
    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (obj == null) return;
        obj.layer = newLayer;
        // Enumerating a Transform yields only its direct children, so the recursion is what
        // reaches nested meshes.
        foreach (Transform child in obj.transform)
        {
            if (child == null) continue;
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }
}
