/*
 * Maps InitializeData.Type to a concrete UserBase. Human gives Human and HumanRemote gives
 * NetHuman.
 */
namespace DorsaNia.Game.User
{
    /// <summary>ユーザーの種類</summary>
    enum UserType
    {
        Human,
        Com,
        HumanRemote,
    }

    /// <summary>
    /// 初期化データからユーザー（操作する人、コンピュータ、通信相手）を作る
    /// </summary>
    static class UserCreator
    {
        public static UserBase CreateUser(InitializeData data)
        {
            switch (data.Type)
            {
                case UserType.Human:
                    return new Human();
                case UserType.HumanRemote:
                    return new NetHuman();
                // Reached for Com and for any value outside the enum.
                default:
                    // COM の思考(ComAI)は呼び出し側が文明の AI を ai に設定する
                    return new ComBase();
            }
        }
    }
}
