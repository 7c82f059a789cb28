/*
 * Holds amounts of three currencies, sums two amounts into a new Money and ranks two amounts, with
 * real counting above special and special above ingame.
 */
using System;

[Serializable]
public class Money {
    public int ingame = 0;
    public int real = 0;
    public int special = 0;

    public Money Add(Money money) {
        var sum = new Money();
        sum.ingame = this.ingame + money.ingame;
        sum.real = this.real + money.real;
        sum.special = this.special + money.special;
        return sum;
    }

    /// <summary>
    /// Scores each side as real×1e11 + special×1e6 + ingame, so real=1 (1e11) beats special=99999
    /// (9.9999e10).
    /// </summary>
    public bool More(Money money) {
        var val1 = this.real * 100000000000f + this.special * 1000000f + this.ingame;
        var val2 = money.real * 100000000000f + money.special* 1000000f + money.ingame;
        return val1 > val2;
    }

    public string ToString() {
        return "Money[ ingame=" + ingame + " real=" + real + " special=" + special + "]";
    }

}
