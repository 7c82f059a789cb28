/*
 * A serializable record whose only field is the award's Money.
 */
using System;

[Serializable]
public class RecordAward {
    public Money money;
}
