using System.Linq;
using NUnit.Framework;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Models;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class UserTests : ServerFixture
    {
        private const string Name = "users1";

        private static UserInfoModel User(long id, string name)
        {
            return new UserInfoModel(id, name, null, 1, 2, true, false, false, null, null, "1234", new[] { "C" + id }, new FingerprintModel[0], new FaceModel[0]);
        }

        [Test]
        public void UsersAreAddedListedReadUpdatedAndRemoved()
        {
            StartTerminal(Name);
            var added = Reply<UserActionEventArgs>("AddUserEvent", () => Server.AddUserAsyncTask(Name, User(5, "Sara")));
            Assert.IsTrue(added.Result);
            Assert.AreEqual(5, added.UserId.UserId);
            Assert.IsFalse(Reply<UserActionEventArgs>("AddUserEvent", () => Server.AddUserAsyncTask(Name, User(5, "Sara"))).Result);
            Assert.IsTrue(Reply<UserActionEventArgs>("UpdateUserEvent", () => Server.UpdateUserAsyncTask(Name, User(5, "Sara B"))).Result);
            Assert.AreEqual("Sara B", Reply<UserInfoEventArgs>("UserInfoEvent", () => Server.GetUserInfoAsyncTask(new UserIdModel(5), Name)).UserInfoModel.Name);

            Assert.IsTrue(Reply<MassUserActionEventArgs>("MassUserInsertEvent", () => Server.MassUserInsertTask(Name, new MassUserInfoModel(new[] { User(6, "Ali"), User(7, "Reza") }))).Result);
            CollectionAssert.AreEqual(new long[] { 5, 6, 7 }, Reply<UserListEventArgs>("UserListEvent", () => Server.GetUserListAsyncTask(Name)).UserListModel.UserIds);
            var mass = Reply<MassUserInfoEventArgs>("MassUserInfoEvent", () => Server.GetMassUserInfoTask(Name, new MassUserIdModel(6, 7))).Users;
            CollectionAssert.AreEqual(new[] { "Ali", "Reza" }, mass.UserInfoModels.Select(u => u.Name));
            var summary = Reply<MassUserInfoSummaryEventArgs>("MassUserInfoSummaryEvent", () => Server.GetMassUserInfoSummaryTask(Name, new MassUserIdModel(5, 5))).Users;
            Assert.AreEqual(1, summary.UserInfoSummaryModels.Single().Cards);

            Assert.IsTrue(Reply<MassUserActionEventArgs>("MassUserRemoveEvent", () => Server.MassUserRemoveTask(Name, new MassUserRemoveModel(new long[] { 6 }))).Result);
            var deleted = Reply<UserActionEventArgs>("DeleteUserEvent", () => Server.DeleteUserByIdAsyncTask(Name, new UserIdModel(7)));
            Assert.IsTrue(deleted.Result);
            CollectionAssert.AreEqual(new long[] { 5 }, Reply<UserListEventArgs>("UserListEvent", () => Server.GetUserListAsyncTask(Name)).UserListModel.UserIds);
            Assert.IsTrue(Reply<SetActionEventArgs>("DeleteAllUsersEvent", () => Server.DeleteAllUsersAsyncTask(Name)).Result);
            Assert.IsEmpty(Reply<UserListEventArgs>("UserListEvent", () => Server.GetUserListAsyncTask(Name)).UserListModel.UserIds);
        }
    }
}
