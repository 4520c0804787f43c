using System.Data.SqlTypes;
using Microsoft.SqlServer.Types;
using System.Data.Entity.Spatial;

namespace Spitfire.Contract
{
    public static class DbGeometryExtensions
    {
        public static DbGeometry MakeValid(this DbGeometry geom)
        {
            // Invalid geometry is round-tripped through WKT into SqlGeometry.MakeValid; the
            // repaired result keeps the original SRID.
            return geom.IsValid ? geom : (DbGeometry.FromText(SqlGeometry.STGeomFromText(new SqlChars((SqlString)geom.AsText()), geom.CoordinateSystemId).MakeValid().STAsText().ToSqlString().ToString(), geom.CoordinateSystemId));
        }
    }
}
