/*
 * Holds shared game-wide types: a RenderSettings value struct of graphics options, and enums for
 * hit text kinds, player classes, menu screens and difficulty levels.
 */
#region Using Statements

using TiltedEngine;
using Color = System.Drawing.Color;


#endregion

namespace ARPGGame
{
    /// <summary>
    /// Being a struct, RenderSettings is copied on assignment, so changing a copy leaves the
    /// original untouched.
    /// </summary>
    public struct RenderSettings
    {
        public int ShadowQuality;
        public bool AmbientOcclusion;
        public bool Glow;
        public bool Lighting;
        public bool TileBorders;
        public bool PostPhosphor;
        public bool PostCurvature;
        /// <summary>
        /// This is a float, so it carries an amount alongside the PostCurvature on/off flag.
        /// </summary>
        public float PostCurvatureAmount;
        public bool PickupTexts;
        public bool DamageTexts;
        public bool PostBloom;
    }

    public enum HitTextType
    {
        PlayerDamaged,
        PlayerHealed,
        EnemyDamaged,
        PlayerGainedMana,
        EnemyCriticallyDamaged
    }

    public enum PlayerClass
    {
        KNIGHT,
        WIZARD,
        RANGER,
        WARLOCK
    }


    public enum MenuType
    {
        MAIN,
        HUD,
        OPTIONS,
        LOBBY,
        SHOP,
        ESCAPE,
        MESSAGE,
        LOADING,
        LOAD,
        USERNAME,
        SERVER_LIST
    }	

    /// <summary>
    /// BehaviorFactory maps each of these three values to a variant name before it builds a
    /// behavior.
    /// </summary>
    public enum Difficulty
    {
        EASY,
        MEDIUM,
        HARD
    }
}
