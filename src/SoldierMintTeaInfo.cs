namespace TF2SoldierMod
{
    /// <summary>
    /// Holds a motor with two flags; Motor is null until assigned.
    /// </summary>
    internal class SoldierMintTeaInfo
    {
        public RoR2.CharacterMotor Motor { get; set; }
        public bool LeniencyFrame { get; set; }
        public bool GroundedJump { get; set; }
    }
}
