/*
 * Declares a two-way mapping between items of a master list and items of a target list.
 */
namespace PointMap.Wpf.Behaviors;

public interface IListItemConverter
{
	object Convert(object masterListItem);
	object ConvertBack(object targetListItem);
}
