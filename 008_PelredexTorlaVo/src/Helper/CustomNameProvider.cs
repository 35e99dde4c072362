/*
 * Assigns default names to new diagram elements when the modeling framework asks for a unique
 * name. The element is first stored in the static TextFileNameEditor.CurrentElement. Each element
 * kind then gets a name whose suffix is the count of siblings of the same kind, so numbering
 * starts at zero. Port names also get a prefix from LibInfo.GetComponentName.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Modeling;

namespace Pelredex.TorlaVo.Helper
{
    public class CustomNameProvider:ElementNameProvider
    {
        #region Overrides of ElementNameProvider

        protected override void SetUniqueNameCore(ModelElement element, string baseName, IDictionary<string, ModelElement> siblingNames)
        {
            TextFileNameEditor.CurrentElement = element;

            if (element is Service)
            {
                var service = element as Service;
                // Example: project "Shop" with two Service siblings gives "ShopService2". The
                // checks are separate ifs, not else-if, so every branch whose type matches runs.
                service.Name = string.Format("{0}Service{1}", GetInfo.GetBaseProjectName(),
                    siblingNames.Count(item => item.Value is Service));
            }
            if (element is Dispatcher)
            {
                var dispatcher = element as Dispatcher;
                // Dispatcher and DBService keep the name the framework gave them when baseName is
                // null or empty.
                if (!string.IsNullOrEmpty(baseName))
                    dispatcher.Name = string.Format("{0}{1}", "Dispatcher", siblingNames.Count(item => item.Value is Dispatcher));
            }
            if (element is DBService)
            {
                var dbService = element as DBService;
                if (!string.IsNullOrEmpty(baseName))
                    dbService.Name = string.Format("{0}{1}", "DBService", siblingNames.Count(item => item.Value is DBService));
            }

            if (element is Application)
            {
                var application = element as Application;
                // Chanel is one more than the sibling count, while the name suffix equals the
                // count. With one Application sibling, Chanel is "2" and the name is baseName +
                // "1".
                application.Chanel = (siblingNames.Count(item => item.Value is Application) + 1).ToString();
                application.Name = string.Format("{0}{1}", baseName, siblingNames.Count(item => item.Value is Application));
            }
            if (element is OutPort)
            {
                var outPort = element as OutPort;
                // The prefix comes from the owning component's name through GetComponentName,
                // which may run the helper process when its cache misses.
                outPort.Name = string.Format("{0}{1}{2}", LibInfo.GetComponentName(((ComponentPort)element).CustomComponent.Name), 
                                    baseName, siblingNames.Count(item => item.Value is OutPort));
            }
            if (element is InPort)
            {
                var inPort = element as InPort;
                inPort.Name = string.Format("{0}{1}{2}", LibInfo.GetComponentName(((ComponentPort)element).CustomComponent.Name),
                                    baseName, siblingNames.Count(item => item.Value is InPort));

            }
        }
        #endregion
    }
}
