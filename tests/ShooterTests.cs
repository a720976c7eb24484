/*
 * Checks shooting plants against zombies spawned in chosen rows. A peashooter fires only once a
 * zombie is in its row and kills it. A threepeater's fire peas fan out, blast an area and split
 * into ice peas. Flying finds projectiles by exact name at the moment it is called, so counts and
 * positions taken from it are what is in flight then.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShooterTests
{
    /// <summary>
    /// FindObjectsOfType skips inactive objects, so a pea back in its pool is not counted.
    /// </summary>
    static Projectile[] Flying(string name) =>
        Object.FindObjectsOfType<Projectile>().Where(p => p.name == name).ToArray();

    [Fact]
    public void AShooterThatSeesAZombieShootsItDead()
    {
        using var game = new GameRun();
        game.StartLevel(1, "peashooter");
        // The peashooter goes into the first of the rows that FreeRows returns, away from the
        // level's own zombie.
        int row = Lawn.FreeRows().Item1;
        game.Plant("peashooter", 0, row);
        game.Do("wait 2");
        Assert.Empty(Flying("Pea")); // the level's zombie walks in another row

        var zombie = Lawn.Spawn("Zombie", row);
        game.WaitUntil(() => Flying("Pea").Length > 0, 2);
        game.WaitUntil(() => zombie.hitPoints < 200, 2);
        // The zombie starts at 200 hit points; the first pea takes 20 off, leaving 180.
        Assert.Equal(180, zombie.hitPoints);
        // The wait allows up to 16 s for the kill. The extra 1.6 s covers the time before the dead
        // zombie is deactivated and the last peas are gone.
        game.WaitUntil(zombie.IsDead, 16);
        game.Do("wait 1.6");
        Assert.False(zombie.gameObject.activeSelf);
        Assert.Empty(Flying("Pea"));
    }

    [Fact]
    public void FirePeasSpreadHitAnAreaAndSplitIntoSlowingPiercingIcePeasThatLeaveTheHitPoint()
    {
        // The threepeater's unlock flag is written before the run starts, so it can be chosen at
        // all.
        using var game = new GameRun(() => PlayerPrefs.SetInt("Plant_Unlocked_threepeater", 1));
        game.StartWithSun(1, "threepeater", "potatomine");
        // A mine takes the level's zombie, so that no side shot meets it; the next wave waits 6 s.
        var first = Lawn.Zombies().Single();
        game.Plant("potatomine", 8, Lawn.Row(first));
        game.WaitUntil(first.IsDead, 6);
        var (row, next) = Lawn.FreeRows();
        game.Plant("threepeater", 0, row);
        var target = Lawn.Spawn("Zombie", row);
        var neighbour = Lawn.Spawn("Zombie", next);

        // Three fire peas at once make one volley. After 0.2 s more, neighbouring shots must be
        // over 0.2 apart in y.
        game.WaitUntil(() => Flying("FirePea").Length == 3, 3);
        game.Do("wait 0.2");
        var ys = Flying("FirePea").Select(p => p.transform.position.y).OrderBy(y => y).ToArray();
        Assert.True(ys[0] < ys[1] - 0.2f && ys[1] < ys[2] - 0.2f, "the three shots fan out");

        game.WaitUntil(() => Flying("IcePea").Length > 0, 2);
        var ice = Flying("IcePea");
        Assert.Equal(4, ice.Length); // 360 / splitAngle 90
        Assert.Equal(170, target.hitPoints); // 20 direct + 10 blast
        Assert.Equal(190, neighbour.hitPoints); // 10 blast, a row away
        var hit = ice.Aggregate(Vector3.zero, (s, p) => s + p.transform.position) / ice.Length;
        // The mean position of the four ice peas marks where the fire pea hit; it must lie within
        // 1 in x and 0.6 in y of the target.
        Assert.True(Mathf.Abs(hit.x - target.transform.position.x) < 1f && Mathf.Abs(hit.y - target.transform.position.y) < 0.6f);
        foreach (var p in ice)
        {
            Vector2 outward = p.transform.position - hit;
            // Each ice pea is 0.4 to 0.7 from that point, with a velocity that points away from
            // it.
            Assert.InRange(outward.magnitude, 0.4f, 0.7f);
            Assert.True(Vector2.Dot(p.GetComponent<Rigidbody2D>().velocity, outward) > 0, "flies away from the hit point");
        }

        game.Do("wait 0.1");
        Assert.All(ice, p => Assert.True(p.gameObject.activeSelf, "ice peas pierce"));
        Assert.All(ice, p => Assert.True((p.transform.position - hit).magnitude > 1f));
        Assert.True(target.hitPoints < 170 && !target.IsDead(), "an ice pea hit it");
        // The hit leaves the target tinted blue, with its animator at half speed.
        Assert.Equal(new Color(0f, 0.5f, 1f, 1f), target.GetComponent<SpriteRenderer>().color);
        Assert.Equal(0.5f, target.GetComponent<Animator>().speed);
        float x = target.transform.position.x;
        game.Do("wait 1");
        Assert.InRange(x - target.transform.position.x, 0.2f, 0.3f); // half of 0.5 a second
    }
}
