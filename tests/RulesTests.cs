using Xunit;

public class RulesTests
{
    [Fact]
    public void EloRatingGivesTheWinnerTenBetweenEqualRatings()
    {
        Assert.Equal(10, Util.CalculateEloRating("Black", true, 1200, 1200));
    }
}
