/*
 * Tests the UK spelling dictionary registered by AddUkSpelling, including overrides read from the
 * UkSpelling:Overrides section.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CYVITIX.Service.Base.Extensions;
using CYVITIX.Service.Base.Spelling;

namespace CYVITIX.Service.Base.Tests;

public class UkSpellingTests
{
    [Fact]
    public void AddUkSpelling_converts_british_english_text_with_overrides()
    {
        // One override adds donut to doughnut, and an empty value for center removes that word
        // from conversion.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["UkSpelling:Overrides:donut"] = "doughnut",
                ["UkSpelling:Overrides:center"] = ""
            })
            .Build();
        var services = new ServiceCollection().AddLogging().AddUkSpelling(configuration);
        var dictionary = services.BuildServiceProvider().GetRequiredService<IUkSpellingDictionary>();

        // Conversion keeps each word's case and punctuation and leaves words such as "check"
        // alone. It runs for "en_GB" but not for "en-US".
        const string text = "Color, COLORS: organized, analyzing the neighbor's check at the theater.";
        Assert.Equal(
            "Colour, COLOURS: organised, analysing the neighbour's check at the theatre.",
            dictionary.NormalizeIfBritishEnglish(text, "en_GB"));
        Assert.Equal(text, dictionary.NormalizeIfBritishEnglish(text, "en-US"));
        Assert.Equal("A doughnut in the center, a fulfilment", dictionary.Normalize("A donut in the center, a fulfillment"));

        // Without overrides, center is converted to centre.
        var plain = new ServiceCollection().AddLogging().AddUkSpelling(new ConfigurationBuilder().Build())
            .BuildServiceProvider().GetRequiredService<IUkSpellingDictionary>();
        Assert.Equal("centre", plain.Normalize("center"));
    }
}
