using UnityEngine;

/// <summary>
/// The player's health, shown on its health bar; at no health the player is no longer alive.
/// </summary>
public class PlayerVitals : MonoBehaviour
{
    [SerializeField] HealthBar healthBar;
    [SerializeField] float maxHealth = 100f;
    [SerializeField] float testDamage = 10f;

    float currentHealth;

    public bool isAlive => currentHealth > 0;

    private void Awake()
    {
        currentHealth = maxHealth;
    }

    private void Start()
    {
        if (healthBar) healthBar.UpdateHealth(currentHealth, maxHealth);
    }

    public void TestTakeDmg()
    {
        currentHealth = Mathf.Clamp(currentHealth - testDamage, 0f, maxHealth);

        if (healthBar) healthBar.UpdateHealth(currentHealth, maxHealth);
    }
}
