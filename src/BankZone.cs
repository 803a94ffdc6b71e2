using UnityEngine;

/// <summary>
/// Победная зона (сундук): игрок, вошедший в триггер, банкует очки из живота и снова становится худым.
/// </summary>
public class BankZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        PlayerController player = other.GetComponent<PlayerController>();
        if (player == null) return;

        // С пустым животом банковать нечего.
        if (ScoreManager.Instance == null || !ScoreManager.Instance.HasBellyScore()) return;

        ScoreManager.Instance.BankBellyScore();
        player.ResetSaturation();
    }
}
