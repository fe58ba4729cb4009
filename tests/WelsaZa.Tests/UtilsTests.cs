using System;
using System.Linq;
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
            Assert.True(password.All(char.IsDigit));
        }

        [Fact]
        public void NoChosenSetThrows()
        {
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
    }
}
