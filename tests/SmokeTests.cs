using Room;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void Smoke()
    {
        using var a = new Client();
        Server.Run(1); System.Console.WriteLine($"t {UnityEngine.Time.time} mobs now {Room.World_.World.Mobs.Count} statues {Room.World_.World.Statues.Count}"); System.Console.WriteLine($"env {Server.EnvironmentAtStart} mobs {Server.MobsAfter30s} statues {Server.StatuesAfter30s} id {a.ID}");
    }
}
