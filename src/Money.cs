using System;

[Serializable]
public class Money {
    public int ingame = 0;
    public int real = 0;
    public int special = 0;

    /// <summary>
    /// Returns a new Money; neither operand is changed.
    /// </summary>
    public Money Add(Money money) {
        var x = new Money();
        x.ingame = this.ingame + money.ingame;
        x.real = this.real + money.real;
        x.special = this.special + money.special;
        return x;
    }

    /// <summary>
    /// Weights rank real above special above ingame: 1 real is 1e11, more than 99999 special at
    /// 9.9999e10.
    /// </summary>
    public bool More(Money money) {
        var val1 = (float)this.real * 100000000000f + (float)this.special * 1000000f + (float)this.ingame;
        var val2 = (float)money.real * 100000000000f + (float)money.special* 1000000f + (float)money.ingame;
        return val1 > val2;
    }

    public string ToString() {
        return "Money[ ingame=" + ingame + " real=" + real + " special=" + special + "]";
    }

}
