/*
 * Unit tests for helpers that need no app. They cover the password generator's length and
 * character sets, the email check, the sequencing wrapper's recovery after an exception, and the
 * JSON round trip of a public key entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelsaZa.Helpers;
using WelsaZa.Models.JsonObjects;
using WelsaZa.Utils;
using Xunit;

namespace WelsaZa.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void GeneratedPasswordHasTheLengthAndEveryChosenSet()
        {
            var password = SecurePassword.GenerateSecurePassword(new PasswordComplexityOptions { Letters = true, Digits = true, Symbols = true, Capitals = true, Length = 12 });

            Assert.Equal(12, password.Length);
            // Each chosen set must appear at least once; a symbol is counted as any character that
            // is neither a letter nor a digit.
            Assert.Contains(password, char.IsLower);
            Assert.Contains(password, char.IsUpper);
            Assert.Contains(password, char.IsDigit);
            Assert.Contains(password, c => !char.IsLetterOrDigit(c));
        }

        [Fact]
        public void GeneratedPasswordUsesOnlyTheChosenSets()
        {
            var password = SecurePassword.GenerateSecurePassword(new PasswordComplexityOptions { Digits = true, Length = 30 });

            Assert.Equal(30, password.Length);
            // With digits as the only set, every one of the 30 characters is a digit.
            Assert.True(password.All(char.IsDigit));
        }

        [Fact]
        public void NoChosenSetThrows()
        {
            // With no set chosen, generating must throw; the exception type is not checked.
            Assert.ThrowsAny<Exception>(() => SecurePassword.GenerateSecurePassword(new PasswordComplexityOptions { Length = 10 }));
        }

        [Theory]
        [InlineData("alice@example.com", true)]
        [InlineData("alice.example.com", false)]
        [InlineData(null, false)]
        public void EmailValidatorNeedsAnAtSign(string email, bool valid)
        {
            Assert.Equal(valid, EmailValidator.IsValidEmail(email));
        }

        [Fact]
        public async Task SequencedWorkRunsAgainAfterACallThrows()
        {
            var runs = new List<string>();
            // Each run first logs its word, yields, then throws for words starting with "bad", so
            // the log shows every call that actually ran.
            Func<string, Task> work = async word => { runs.Add(word); await Task.Yield(); if (word.StartsWith("bad")) throw new InvalidOperationException(); };
            // The two-argument form joins its arguments, so ("bad", 1) runs as "bad1".
            Func<string, int, Task> pairWork = (word, n) => work(word + n);
            var sequenced = work.ToSequence();
            var pairSequenced = pairWork.ToSequence();

            await Assert.ThrowsAsync<InvalidOperationException>(() => sequenced("bad"));
            await sequenced("good");
            await Assert.ThrowsAsync<InvalidOperationException>(() => pairSequenced("bad", 1));
            await pairSequenced("good", 2);

            // The call after each throw still runs: the log is bad, good, bad1, good2 in call
            // order.
            Assert.Equal(new[] { "bad", "good", "bad1", "good2" }, runs);
        }

        [Fact]
        public void PublicKeyEntryKeepsItsKeyThroughJson()
        {
            var json = new PublicKeyEntry { Guid = Guid.NewGuid(), PublicKey = "00c0ffee" }.SerializeToString();

            // The key string comes back unchanged after serializing and deserializing.
            Assert.Equal("00c0ffee", JsonObject.DeserializeFromString<PublicKeyEntry>(json).PublicKey);
        }
    }
}
