/// <summary>
/// ユーザー情報
/// </summary>
public class user
{
     /// <summary>
     /// ログ用のId。保存されていなければ作って保存する
     /// </summary>
     public string GenerateId
     {
          get
          {
               string id = Utility.GenerateId;
               // An empty stored id counts as unset.
               if( string.IsNullOrEmpty( id ) )
               {
                    // Format N is 32 hex digits without hyphens; the new id is written back
                    // through Utility.GenerateId, then returned.
                    id = System.Guid.NewGuid().ToString( "N" );
                    Utility.GenerateId = id;
               }
               return id;
          }
     }
}
