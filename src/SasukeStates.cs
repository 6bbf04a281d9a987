/*
 * Registers each entity state type his skills use with Content. Through KizunaEntrance, it also
 * ties his body name to the SasukeIntro state and a SasukeEntrance factory. Init only registers
 * types and never constructs a state itself.
 */
using EntityStates;
using KizunaMod;
using SasukeRinneganMod.Modules;
using SasukeRinneganMod.Survivors.SasukeRinnegan.Bonds;
using SasukeRinneganMod.Survivors.SasukeRinnegan.SkillStates;

namespace SasukeRinneganMod.Survivors.SasukeRinnegan
{
    public static class SasukeStates
    {
        public static void Init()
        {
            // The main state comes first. The rest follow in blank-line separated groups, with one
            // group per skill.
            Content.AddEntityState(typeof(SasukeRinneganMain));

            Content.AddEntityState(typeof(SasukeIntro));
            // The lambda returns a new SasukeEntrance each time it is invoked, so separate
            // invocations never share an entrance instance.
            KizunaEntrance.Register("SasukeRinneganBody", typeof(SasukeIntro),
                () => new SasukeEntrance());

            Content.AddEntityState(typeof(SasukePrimary));
            Content.AddEntityState(typeof(Kusanagi));
            Content.AddEntityState(typeof(KusanagiFinisher));
            Content.AddEntityState(typeof(AirKusanagi));
            Content.AddEntityState(typeof(KusanagiDive));

            Content.AddEntityState(typeof(ChidoriGather));
            Content.AddEntityState(typeof(ChidoriRush));

            Content.AddEntityState(typeof(EntonGather));
            Content.AddEntityState(typeof(Amenotejikara));

            Content.AddEntityState(typeof(ChibakuTensei));
            Content.AddEntityState(typeof(ChibakuCrush));

            Content.AddEntityState(typeof(IndraArrow));
            Content.AddEntityState(typeof(IndraLoose));
        }
    }
}
