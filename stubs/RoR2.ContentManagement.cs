// Stand-in for the game's content manager (RoR2.ContentManagement): the loaded unlockables and survivors, which the
// host sets.
namespace RoR2.ContentManagement;

public static class ContentManager
{
    public static UnlockableDef[] unlockableDefs = [];
    public static SurvivorDef[] survivorDefs = [];
}
