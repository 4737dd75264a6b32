/*
 * Handler for modules with get-one, get-all, create, update, upsert, delete and sort, all run by
 * ModuleRepository. The constructor decides the login flag by looking for any access token row
 * owned by the request's user id, then builds the repository with the request and that flag. A
 * failure there is recorded as Code 1000001 with its message, which the dispatcher treats as a
 * refusal. Each action returns the repository's string, an empty string when the repository is
 * absent, or an error response tagged with the router.
 */
using telviRo.Common.DB;
using telviRo.Entity;
using telviRo.Model;
using telviRo.Repository.Common;
using telviRo.Repository.Systems;

namespace telviRo.Core.Systems
{
    public class Module
    {
        private ModuleRepository? Repository { get; set; }
        private bool IsLogin { get; set; }
        public int UserId { get; set; }
        public int Code { get; set; }
        public string? Message { get; set; }
        private ResponseBuilder ResponseBuilder { get; set; }

        private RequestModel Request { get; set; }

        public Module(RequestModel _request)
        {
            this.Request = _request;
            this.ResponseBuilder = new ResponseBuilder();
            try
            {
                IsLogin = false;
                // Any single token row for this user id is enough to count as logged in.
                if (MySqlORM.DB.Queryable<UserAccessTokens>().Where(tk => tk.TokenableId == Request.UserId).Any())
                {
                    IsLogin = true;
                }
                this.Repository = new ModuleRepository(Request) { IsLogin = this.IsLogin };
            }
            catch(Exception ex) 
            {
                this.Message = ex.Message;
                this.Code = 1000001;
            }
        }


        public string GetOne(string id)
        {
            try 
            {
                // The dispatcher supplies the request's parameter string as id, empty when no
                // parameters were sent.
                return this.Repository?.GetOne(id)?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        //All query
        public string GetAll(string? param = null)
        {
            try 
            {
                // Repository calls other than GetOne and Remove take no argument, since the
                // repository reads what it needs from the request.
                return this.Repository?.GetAll()?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        public string Create(string? param = null)
        {
            try 
            {
                return this.Repository?.Create()?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        //Update
        public string Update(string? param = null)
        {
            try 
            {
                return this.Repository?.Update()?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        //Create or update
        public string UpdateOrCreate(string? param = null)
        {
            try 
            {
                return this.Repository?.UpdateOrCreate()?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }

        //Delete
        public string Remove(string id)
        {
            try 
            {
                // The id to delete is the same raw parameter string the dispatcher passes to every
                // action.
                return this.Repository?.Remove(id)?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
        //排序
        public string SortItems(string? param = null)
        {
            try 
            {
                // Sorting data is read by the repository from the request, not from param.
                return this.Repository?.SortItems()?? string.Empty;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(this.Request.Router).Error(ex.Message);
            }
        }
    }
}
