/*
 * Shows a Money value in up to three text and sign pairs, one per currency. Each pair is active
 * only when its amount is positive, and unassigned fields are skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoneyDisplay : MonoBehaviour {
    public GameObject signIngame;
    public Text textIngame;

    public GameObject signReal;
    public Text textReal;

    public GameObject signSpecial;
    public Text textSpecial;


    /// <summary>
    /// The other two currencies stay zero, so their texts and signs are hidden.
    /// </summary>
    public void SetIngame(int count) {
        Set(new Money() { ingame = count });
    }

    public void SetSpecial(int count) {
        Set(new Money() { special = count });
    }

    /// <summary>
    /// A null money hides every assigned element. A zero or negative amount hides its pair and
    /// leaves the old text in place.
    /// </summary>
    public void Set(Money money) {
        if (textIngame != null) {
            textIngame.gameObject.SetActive(money != null && money.ingame > 0);
            if (money != null && money.ingame > 0) textIngame.text = money.ingame.ToString();
        }
        if (signIngame != null) signIngame.gameObject.SetActive(money != null && money.ingame > 0);

        if (textReal != null) {
            textReal.gameObject.SetActive(money != null && money.real > 0);
            if (money != null && money.real > 0) textReal.text = money.real.ToString();
        }
        if (signReal != null) signReal.gameObject.SetActive(money != null && money.real > 0);

        if (textSpecial != null) {
            textSpecial.gameObject.SetActive(money != null && money.special > 0);
            if (money != null && money.special > 0) textSpecial.text = money.special.ToString();
        }
        if (signSpecial != null) signSpecial.gameObject.SetActive(money != null && money.special > 0);
    }
}
