namespace Managers
{
    /// <summary>
    /// Modifica l'evaluation dei punti azione in fine round.
    /// ConstantModifier somma un bonus fisso; StackingModifier lo scala in base alle tile esplorate.
    /// </summary>
    public interface IActionPointEvaluationModifier
    {
        /// <summary>
        /// Returns the action points after this modifier applies, given the base value and the
        /// tiles explored this round.
        /// </summary>
        int EvaluationModifier(int baseActionPoints, int exploredTiles);
    }
}
