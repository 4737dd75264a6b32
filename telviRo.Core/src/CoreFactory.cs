/*
 * Routes one request to a handler class and method chosen at run time by reflection. The request
 * key becomes a type name under telviRo.Core, and the method name selects a public method on that
 * type; the database and init flags must be set first. The caller is cleared either by an
 * RSA-encrypted internal key that must match the configured cloud token, or by its login token and
 * the per-user router list in GlobalCache. The handler is then built from the request and refused
 * if its constructor left a nonzero Code with a Message. Otherwise it gets the optional socket
 * sender and is called with the raw parameter string, and any failure becomes an error body.
 */
using System.Diagnostics;
using System.Reflection;
using telviRo.Common.DB;
using telviRo.Common.Helper;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository;
using GlobalCache = telviRo.Repository.GlobalCache;
using telviRo.Repository.Common;
using telviRo.ShareData;

namespace telviRo.Core
{
    public class CoreFactory
    {
        /// <summary>
        /// Callback passed to handlers that expose SetSocketSendMSG, so they can push a string
        /// buffer over the caller's socket.
        /// </summary>
        public delegate long SocketSendMSG(string buffer);

        public ResponseCoreFactoryModel Run(RequestModel data,SocketSendMSG? socketSendMSG=null)
        {
            var res = new ResponseCoreFactoryModel();
            res.IsMulticast = data.IsMulticast;
            try
            {
                // Key carries any sub-namespace. For example, Key "Systems.Language" with Method
                // "GetAll" resolves telviRo.Core.Systems.Language and sets Router to
                // "Systems.Language.GetAll".
                string objname = "telviRo.Core." + data.Key;
                // Without an assembly name, Type.GetType searches only the calling assembly and
                // the core library, so handler classes must be defined in this assembly.
                Type? _object = Type.GetType(objname) ?? throw new InvalidOperationException("Object Not Found");
                // Router is set before the database check so every error response below can carry
                // it.
                data.Router = data.Key + "." + data.Method;
                // A disconnected or uninitialised database gets code 401 and returns directly
                // instead of going through the catch blocks.
                if (SharedCache.IsMySQLConnected == false || SharedCache.IsInited == false)
                {
                    res.Body = new ResponseBuilder().SetStation(data.StationId).WithRouter(data.Router).WithCode(401).Error("Database is disconnected");
                    return res;
                }
                object? obj = null;
                bool isCheckPermission = false;
                // When an encryption key is present, it must decrypt with the cached private key
                // to the CloudToken in the SETTING section of the INI file. A match clears the
                // user id and skips the token and router checks below.
                if (!string.IsNullOrEmpty(data.EncryptionKey))//Internal key verification
                {
                    try 
                    {
                        string CloudToken = RSAEncrypt2.RSADecrypt(data.EncryptionKey, RSACache.PrivateKey);
                        string KeyToken = INIFileHelper.IniReadValue("SETTING", "CloudToken");
                        if (CloudToken != KeyToken)
                            throw new InvalidOperationException("Access Failed");
                        data.UserId = "";
                        isCheckPermission= true;
                    }
                    catch (Exception ex) 
                    {
                        // A mismatch and a decryption error both surface with this same message.
                        throw new InvalidOperationException("Access Failed");
                    }
                    
                }
                if (!isCheckPermission)
                {
                    //Return to the user id that has logged in
                    if (data.Token != null && (GlobalCache.UserTokens.Tokens!.Any(a => a.Token == data.Token) || MySqlORM.DB.Select<UserAccessTokens>().Where(a => a.Token == data.Token).ToOne() != null))
                    {
                        // The user id is read from the token only when that token is in the cached
                        // token list or the UserAccessTokens table; otherwise the id sent in the
                        // request stays.
                        data.UserId = JWT_Token.GetToken(data.Token);
                    }
                    //If there is a menu permission array, check the permissions here
                    if (GlobalCache.SystemRouter.Routers != null)
                    {
                        // Only routes registered in the system list with a status other than -1
                        // are checked; unregistered routes and -1 routes run for any caller.
                        SystemRouters? ret = GlobalCache.SystemRouter.Routers.Where(r => r.Key == data.Key).Where(r => r.Method == data.Method).FirstOrDefault();
                        if (ret != null && ret.Status!=-1)
                        {
                            // A checked route needs a cached user with this id whose own router
                            // list holds the same key and method. A missing user, including when
                            // the user list is null, is refused.
                            Users? user = GlobalCache.UserList.Users?.Where(u => u.Id == data.UserId).FirstOrDefault();
                            if (user != null)
                            {
                                var _router=user.SystemRouters!.Where(r => r.Key == data.Key).Where(r => r.Method == data.Method).FirstOrDefault();
                                if (_router == null)
                                    throw new InvalidOperationException("No Permission");
                            }
                            else {
                                throw new InvalidOperationException("No Permission");
                            }
                        }
                    }
                }
                // The handler needs a constructor taking one RequestModel, which receives the
                // request with UserId and Router already set.
                obj = Activator.CreateInstance(_object, data);
                if (obj == null) throw new InvalidOperationException("Object Not Found");
                //对job对象的参数进行赋值后,在这里判断有没有没有设置, code和message属性,如果返回了报错误信息给调用程序,不执行action
                var prop = obj.GetType().GetProperty("Code");
                // Handler constructors catch their own errors and store them in Code and Message.
                // A nonzero Code with a non-null Message stops the call and its text becomes the
                // error body; a nonzero Code without a Message lets the call go on.
                if (prop != null)
                {
                    var value = prop.GetValue(obj);
                    if (value != null)
                    {
                        var intValue = Convert.ToInt32(value);
                        if (intValue != 0)
                        {
                            var prop2 = obj.GetType().GetProperty("Message");
                            if (prop2 != null)
                            {
                                var value2 = prop2.GetValue(obj);
                                if (value2 != null)
                                {
                                    throw new InvalidDataException(value2.ToString());
                                }
                            }
                        }
                    }
                }
                Type? type = obj.GetType();
                // Only a public method with this exact name is found; a name with several
                // overloads throws, and the general catch turns that into an error body.
                MethodInfo? methodInfo = type?.GetMethod(data.Method ?? "");
                if (methodInfo == null)
                {
                    throw new InvalidOperationException("Object Not Found");
                }
                MethodInfo? setMethod = type?.GetMethod("SetSocketSendMSG");
                // The sender is passed only when one was given; handlers without this hook are
                // skipped.
                setMethod?.Invoke(obj, socketSendMSG!=null? new object[] { socketSendMSG! }:Array.Empty<object>());
                //DAO method invocation
                var parameters = new object[] { string.IsNullOrEmpty(data.Parameters) ? string.Empty : data.Parameters! };
                // Every action gets exactly one string argument, which is empty when the request
                // has no parameters, so action methods must take a single string.
                var _result = methodInfo.Invoke(obj, parameters);
                res.Body = _result != null ? _result.ToString() : null;
            }
            catch(TargetInvocationException e)
            {
                // Exceptions thrown inside the handler's constructor or action arrive wrapped, so
                // the inner message is what reaches the caller.
                Debug.WriteLine("Target method threw an exception: " + e?.InnerException?.Message);
                res.Body = new ResponseBuilder().SetStation(data.StationId).WithRouter(data.Router).Error(e?.InnerException?.Message ?? "An unknown error occurred.");
            }
            catch (Exception ex) 
            {
                // Lookup, permission and Code/Message errors raised above end here, with their own
                // message as the error text.
                res.Body = new ResponseBuilder().SetStation(data.StationId).WithRouter(data.Router).Error(ex.Message);
            }
            return res;
        }
    }
}
