global using System;
global using System.Collections.Generic;
global using Welletec.Pilot.AutomationScripts;
global using Welletec.Pilot.Automation;
