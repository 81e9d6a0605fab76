/*
 * Carries an optional organization id; XmlSerializer omits its element when the id is null, via
 * ShouldSerializeOrganizationId.
 */
using System;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class AdminSettings
    {
        [XmlElement]
        public Guid? OrganizationId { get; set; }

        public bool ShouldSerializeOrganizationId()
        {
            return OrganizationId.HasValue;
        }
        
    }
}
