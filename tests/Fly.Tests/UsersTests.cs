using Xunit;

namespace Fly.Tests
{
    /// <summary>The users cache as the supervisor override and the password change look a login up in it.</summary>
    public class UsersTests
    {
        [Fact]
        public void ALoginIsFoundInAnyCaseOnlyWhileTheUserIsActive()
        {
            Users.Clear();
            try
            {
                Users.Add(new Users.UserClass { Id = 1, Name = "Mona", IsActive = true });
                Users.Add(new Users.UserClass { Id = 2, Name = "Karim", IsActive = false });

                Assert.True(Users.TryGetUser("MONA", out var mona));
                Assert.Equal(1, mona.Id);
                Assert.False(Users.TryGetUser("karim", out _));
                Assert.True(Users.TryGetUser(2, out _));   // by ID (who edited a ticket) a stopped user is still known

                Users.Update(new Users.UserClass { Id = 2, Name = "Karim", IsActive = true });
                Assert.True(Users.TryGetUser("Karim", out _));
                Users.Delete(1);
                Assert.False(Users.TryGetUser("Mona", out _));
                Assert.False(Users.Exists(1));
            }
            finally { Users.Clear(); }
        }
    }
}
