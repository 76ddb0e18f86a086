/*
 * Kinds of account action: editing, adding a new one, or onboarding.
 */
namespace quadaRa.Core.Models.Config
{
    public enum AccountAction
    {
        Edit,
        AddNew,
        Onboarding
    }
}
