/*
 * Numbered codes for contractor and worker types, each starting at 1, so 0 has no name.
 */
namespace rPlanControl.dal
{
    public enum ContractorType
    {
        Company = 1,
        Freelancer = 2,
        NoWorkerCompany = 3
    }

    public enum WorkerType
    {
        Salaried = 1,
        Self = 2,
        SelfCompany = 3
    }

}
