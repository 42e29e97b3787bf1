public static class GameManager
{
    // The game's current stage, which the level generator takes as its difficulty; it starts at 1
    // because difficulty 0 would divide by zero.
    public static int Stage = 1;
}
