/*
 * Plain log entry with id, title and description; virtual members let subclasses override them.
 */
namespace Privora.IO.Contract
{
    /// <summary>
    /// Summary description for Log.
    /// </summary>
    public class Log
    {
        public virtual int Id
        {
            get;set;
        }

    
		public virtual string Title
        {
            get;set;
        }


		public virtual string Description
        {
            get;
            set;
        }
    }
}
