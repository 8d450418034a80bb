/*
 * Slots for special values; MAX, 6, counts the six before it.
 */
namespace WorldModel.Engine.Formulas
{
    public enum SpecialParameterIndex
    {
        IsTest,
        Turn,
        IsSameIdentity,
        IsSeaMigration,
        MergeValue1,
        MergeValue2,
        MAX,
    }
}
