/*
 * Describes a directory on a drive as a tree node with its depth, full path and observable child
 * directories.
 */
using System;
using System.Collections.ObjectModel;
namespace SoltaRia.AEM.Domain {
    public interface ILocationDirectory {
        Guid DriveId { get; set; }
        string FullPath { get; set; }
        int Level { get; set; }
        string Name { get; set; }
        bool IsCreated { get; set; }
        ObservableCollection<ILocationDirectory> ChildItems { get; set; }
    }
}
